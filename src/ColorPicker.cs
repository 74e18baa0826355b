/*
 * Builds a colour picker under a parent transform: a saturation/value square whose 64×64 texture
 * is redrawn for the current hue, a vertical hue strip, a swatch, a hex field and a Random button.
 * The three floats h, s and v are the only colour state; the drag handlers change them, then Moved
 * moves the cursors, refreshes swatch and hex text and raises Changed. Typing a hex value or
 * pressing Random also raises Changed, while Set updates the display silently.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuitTailor
{
    /// <summary>
    /// Hue + saturation/value square + hex + a swatch — the click-and-drag picker.
    /// </summary>
    internal class ColorPicker
    {
        readonly RawImage square;
        readonly Texture2D squareTex, hueTex;
        readonly RectTransform squareCursor, hueCursor;
        readonly TMP_InputField hex;
        readonly Image swatch;
        readonly List<GameObject> parts = new List<GameObject>();
        const int TexSize = 64;
        /// <summary>
        /// Hue, saturation and value, each kept in 0..1; the cursors, the square's pixels and the
        /// reported colour are all derived from them.
        /// </summary>
        float h, s, v;
        /// <summary>
        /// True only while ShowHex writes the hex text, so any input callback fired by that write
        /// returns early instead of reparsing and raising Changed again.
        /// </summary>
        bool quiet;

        /// <summary>
        /// Raised for user edits (drag, hex entry, Random) but not by Set.
        /// </summary>
        public event Action<Color32> Changed;

        public ColorPicker(Transform parent, float left, float top, float size)
        {
            var sq = Ui.TL("SV", parent, left, top, size, size);
            square = sq.gameObject.AddComponent<RawImage>();
            squareTex = new Texture2D(TexSize, TexSize, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            square.texture = squareTex;
            // The drag reports a position normalised to the square, which can fall outside 0..1
            // when the pointer leaves it, hence the clamps; x is saturation, y is value.
            sq.gameObject.AddComponent<Drag>().OnDrag = p => { s = Mathf.Clamp01(p.x); v = Mathf.Clamp01(p.y); Moved(); };
            squareCursor = Ui.Rect("Cursor", sq, 0, 0, 12, 12);
            // With both anchors at the bottom-left corner, the anchoredPosition set in Cursors is
            // a plain offset from that corner.
            squareCursor.anchorMin = squareCursor.anchorMax = Vector2.zero;
            Ui.Box(squareCursor, Color.white).raycastTarget = false;
            Ui.Box(Ui.Rect("In", squareCursor, 0, 0, 8, 8), Color.black).raycastTarget = false;

            var hueRect = Ui.TL("Hue", parent, left + size + 10, top, 26, size);
            var hueImg = hueRect.gameObject.AddComponent<RawImage>();
            hueTex = new Texture2D(1, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            // Row i gets hue i/127, so the bottom row is hue 0 and the top row hue 1.
            for (int i = 0; i < 128; i++) hueTex.SetPixel(0, i, Color.HSVToRGB(i / 127f, 1f, 1f));
            hueTex.Apply();
            hueImg.texture = hueTex;
            // A new hue changes every pixel of the square, so it is repainted before Moved reports
            // the colour; the 0.9999 factor keeps h just below 1.
            hueRect.gameObject.AddComponent<Drag>().OnDrag = p => { h = Mathf.Clamp01(p.y) * 0.9999f; Paint(); Moved(); };
            hueCursor = Ui.Rect("Cursor", hueRect, 0, 0, 32, 5);
            hueCursor.anchorMin = hueCursor.anchorMax = new Vector2(0.5f, 0);
            Ui.Box(hueCursor, Color.white).raycastTarget = false;

            var swRect = Ui.TL("Swatch", parent, left + size + 46, top, 110, 50);
            swatch = Ui.Box(swRect, Color.white);
            var hexLabel = Ui.TL("HexLabel", parent, left + size + 46, top + 60, 110, 20);
            Ui.Text(hexLabel, "Hex", 13, TextAlignmentOptions.Left, Ui.TextCol);
            hex = Ui.Input(Ui.TL("Hex", parent, left + size + 46, top + 82, 110, 30), "#RRGGBB", 7, t =>
            {
                if (quiet) return;
                // Input shorter than six characters is ignored, so partial typing does nothing; a
                // missing '#' is added, e.g. "12ab34" is parsed as "#12ab34".
                if (t.Length >= 6 && ColorUtility.TryParseHtmlString(t.StartsWith("#") ? t : "#" + t, out var c))
                {
                    Color.RGBToHSV(c, out h, out s, out v);
                    // ShowHex is not called here, so the text the user is typing is left as typed.
                    Paint(); Cursors(); swatch.color = c;
                    Changed?.Invoke(c);
                }
            });
            var rnd = Ui.Button(Ui.TL("Random", parent, left + size + 46, top + 120, 110, 30), "Random", () =>
            {
                // Any hue, but saturation at least 0.45 and value at least 0.35.
                Color32 c = Color.HSVToRGB(UnityEngine.Random.value, UnityEngine.Random.Range(0.45f, 1f), UnityEngine.Random.Range(0.35f, 1f));
                Set(c); Changed?.Invoke(c);
            }, 14);

            // Only top-level objects are listed; the cursors are their children, so SetVisible
            // hides them too.
            parts.Add(sq.gameObject); parts.Add(hueRect.gameObject); parts.Add(swRect.gameObject);
            parts.Add(hexLabel.gameObject); parts.Add(hex.gameObject); parts.Add(rnd.Button.gameObject);
            Paint();
        }

        public void SetVisible(bool on) { foreach (var p in parts) p.SetActive(on); }

        public void Set(Color32 c)
        {
            // Greys and black have no meaningful hue, so h is kept unless s and v are both above
            // 0.001; Set(white) gives s = 0 and leaves the hue strip where it was.
            Color.RGBToHSV(c, out float nh, out s, out v);
            if (s > 0.001f && v > 0.001f) h = nh;
            Paint(); Cursors(); ShowHex(c);
        }

        void Moved()
        {
            Color32 c = Color.HSVToRGB(h, s, v);
            Cursors(); ShowHex(c);
            Changed?.Invoke(c);
        }

        void ShowHex(Color32 c)
        {
            swatch.color = c;
            quiet = true; hex.text = Design.ToHex(c); quiet = false;
        }

        void Cursors()
        {
            // Example: s = 0.5, v = 1 on a 200×200 square puts the cursor at (100, 200).
            var sz = square.rectTransform.rect.size;
            squareCursor.anchoredPosition = new Vector2(s * sz.x, v * sz.y);
            var hsz = hueCursor.parent.GetComponent<RectTransform>().rect.size;
            hueCursor.anchoredPosition = new Vector2(0, h * hsz.y);
        }

        void Paint()
        {
            var px = new Color32[TexSize * TexSize];
            for (int i = 0; i < TexSize; i++) for (int j = 0; j < TexSize; j++)
                    px[i * TexSize + j] = Color.HSVToRGB(h, j / (float)(TexSize - 1), i / (float)(TexSize - 1));
            squareTex.SetPixels32(px); squareTex.Apply();
        }

        /// <summary>
        /// Reports pointer-down and every drag event as a position in the rect: (0,0) at the
        /// bottom-left, (1,1) at the top-right.
        /// </summary>
        class Drag : MonoBehaviour, IPointerDownHandler, IDragHandler
        {
            public Action<Vector2> OnDrag;
            public void OnPointerDown(PointerEventData e) => Report(e);
            void IDragHandler.OnDrag(PointerEventData e) => Report(e);
            void Report(PointerEventData e)
            {
                var rt = (RectTransform)transform;
                // If the screen point can't be mapped into the rect, the event is dropped.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, e.position, e.pressEventCamera, out var p)) return;
                var r = rt.rect;
                // Example: xMin = -50, width 100, local x = 0 gives 0.5.
                OnDrag?.Invoke(new Vector2((p.x - r.xMin) / r.width, (p.y - r.yMin) / r.height));
            }
        }
    }
}
