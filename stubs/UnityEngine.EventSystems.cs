// Stand-in for Unity's event system (UnityEngine.EventSystems): the handler interfaces the
// plug-in implements and the pointer data handed to them.
namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position, scrollDelta;
        public Camera pressEventCamera;
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
}
