// Stand-in for Unity's uGUI (UnityEngine.UI): graphics, buttons, sliders, scroll views and the
// vertical layout with its content size fitter. Setting Slider.value fires onValueChanged.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic { }
    public class RawImage : Graphic { public Texture texture; }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable { public UnityEvent onClick = new UnityEvent(); }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1f;
        public bool wholeNumbers;
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        float current;

        /// <summary>Clamped to the range and rounded when whole; a change fires onValueChanged.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.RoundToInt(v);
                if (v == current) return;
                // The handle is not moved in this stub, where Unity repositions handleRect to
                // match the new value.
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public Direction direction;
        public RectTransform handleRect;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;

        /// <summary>1 with the content's top in view, 0 with its bottom, read from the content's position.</summary>
        public float verticalNormalizedPosition
        {
            get { float room = content.rect.height - viewport.rect.height; return room <= 0 ? 1f : 1f - content.anchoredPosition.y / room; }
            set { float room = Math.Max(0f, content.rect.height - viewport.rect.height); content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * room); }
        }
    }

    public class RectMask2D : MonoBehaviour { }
    public class LayoutElement : MonoBehaviour { public float preferredHeight = -1f; }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public bool childControlHeight, childControlWidth, childForceExpandHeight;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);

        /// <summary>The padding, every active child's preferred height and the spacing between them.</summary>
        internal float PreferredHeight()
        {
            // A child with no LayoutElement adds no height in this stub, where Unity also asks its
            // other layout components, such as text, for a preferred height.
            var kids = Enumerable.Range(0, transform.childCount).Select(transform.GetChild).Where(c => c.gameObject.activeSelf).ToList();
            return padding.top + padding.bottom + Math.Max(0, kids.Count - 1) * spacing
                + kids.Sum(c => Math.Max(0f, c.GetComponent<LayoutElement>()?.preferredHeight ?? 0f));
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;

        internal void Fit()
        {
            var group = GetComponent<VerticalLayoutGroup>();
            // MinSize, horizontal fitting and objects without a VerticalLayoutGroup are left
            // unsized in this stub, where Unity sizes them from any layout component.
            if (verticalFit != FitMode.PreferredSize || group == null) return;
            var rt = (RectTransform)transform;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, group.PreferredHeight());
        }
    }
}
