using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SuitTailor
{
    /// <summary>
    /// uGUI builders for the Suits tab and the colour picker, in pixels of the parent rect, with
    /// the panel's dark colours and the orange of a selected button.
    /// </summary>
    internal static class Ui
    {
        /// <summary>The game's own font once TailorTab has found it; null leaves TMP's default.</summary>
        public static TMP_FontAsset Font;
        public static readonly Color TextCol = new Color(0.75f, 0.75f, 0.75f), TextBright = new Color(1f, 0.95f, 0.9f),
            Panel = new Color(0.05f, 0.05f, 0.06f, 0.94f), Field = new Color(0.12f, 0.12f, 0.13f);
        static readonly Color Idle = new Color(0.2f, 0.2f, 0.22f), On = new Color(0.91f, 0.4f, 0.11f);

        internal class LabeledButton { public Button Button; public TextMeshProUGUI Label; }

        /// <summary>A rect placed from its parent's top-left corner, y counting down.</summary>
        public static RectTransform TL(string name, Transform parent, float left, float top, float w, float h)
        {
            var rt = New(name, parent);
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0, 1);
            rt.anchoredPosition = new Vector2(left, -top);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>A rect centred at x, y from its parent's centre, y counting up.</summary>
        public static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var rt = New(name, parent);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        static RectTransform New(string name, Transform parent)
        {
            var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>A rect covering its whole parent.</summary>
        static RectTransform Fill(string name, Transform parent)
        {
            var rt = New(name, parent);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            return rt;
        }

        public static Image Box(RectTransform rt, Color c)
        {
            var img = rt.gameObject.AddComponent<Image>();
            img.color = c;
            return img;
        }

        public static TextMeshProUGUI Text(RectTransform rt, string text, float size, TextAlignmentOptions align, Color c)
        {
            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) t.font = Font;
            t.text = text;
            t.fontSize = size;
            t.alignment = align;
            t.color = c;
            // Labels never take clicks from the buttons and fields under them.
            t.raycastTarget = false;
            return t;
        }

        public static TMP_InputField Input(RectTransform rt, string placeholder, int limit, Action<string> changed)
        {
            Box(rt, Field);
            var area = Fill("Text Area", rt);
            area.sizeDelta = new Vector2(-12, 0);
            area.gameObject.AddComponent<RectMask2D>();
            var f = rt.gameObject.AddComponent<TMP_InputField>();
            f.textViewport = area;
            f.placeholder = Text(Fill("Placeholder", area), placeholder, 14, TextAlignmentOptions.Left, new Color(1, 1, 1, 0.35f));
            f.textComponent = Text(Fill("Text", area), "", 14, TextAlignmentOptions.Left, TextBright);
            f.characterLimit = limit;
            f.onValueChanged.AddListener(s => changed(s));
            return f;
        }

        public static LabeledButton Button(RectTransform rt, string label, Action click, float size)
        {
            var b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = Box(rt, Idle);
            b.onClick.AddListener(() => click());
            var text = Fill("Label", rt);
            text.sizeDelta = new Vector2(-8, 0);
            return new LabeledButton { Button = b, Label = Text(text, label, size, TextAlignmentOptions.Center, TextBright) };
        }

        /// <summary>A selected button shows orange, the others grey.</summary>
        public static void SetOn(LabeledButton b, bool on) => b.Button.targetGraphic.color = on ? On : Idle;

        public static Slider Slider(RectTransform rt, float min, float max, bool whole, Action<float> changed)
        {
            var track = Fill("Track", rt);
            track.sizeDelta = new Vector2(0, -16);
            Box(track, Field);
            var s = rt.gameObject.AddComponent<Slider>();
            var area = Fill("Handle Slide Area", rt);
            area.sizeDelta = new Vector2(-12, 0);
            s.handleRect = Fill("Handle", area);
            s.handleRect.sizeDelta = new Vector2(12, 0);
            s.targetGraphic = Box(s.handleRect, TextBright);
            s.minValue = min;
            s.maxValue = max;
            s.wholeNumbers = whole;
            s.onValueChanged.AddListener(v => changed(v));
            return s;
        }

        public static Scrollbar Scrollbar(RectTransform rt)
        {
            Box(rt, Field);
            var sb = rt.gameObject.AddComponent<Scrollbar>();
            sb.direction = UnityEngine.UI.Scrollbar.Direction.BottomToTop;
            sb.handleRect = Fill("Handle", rt);
            sb.targetGraphic = Box(sb.handleRect, Idle);
            return sb;
        }
    }

    /// <summary>
    /// Each wheel notch scrolls a list by a fixed number of pixels, kept within the content.
    /// </summary>
    internal class WheelStep : MonoBehaviour, IScrollHandler
    {
        ScrollRect scroll;
        RectTransform content;
        float step;

        public void Init(ScrollRect s, RectTransform c, float px) { scroll = s; content = c; step = px; }

        public void OnScroll(PointerEventData e)
        {
            // The content's y grows as the list moves up; a notch up (positive) goes back toward
            // the top. Only the notch's direction counts, not how far the wheel reports it.
            float room = Mathf.Max(0f, content.rect.height - scroll.viewport.rect.height);
            float dy = e.scrollDelta.y > 0 ? -step : e.scrollDelta.y < 0 ? step : 0f;
            var p = content.anchoredPosition;
            content.anchoredPosition = new Vector2(p.x, Mathf.Clamp(p.y + dy, 0f, room));
        }
    }

    /// <summary>Reports the up arrow as -1 and the down arrow as +1, read each frame.</summary>
    internal class ArrowKeys : MonoBehaviour
    {
        public Action<int> Step;

        void Update()
        {
            var k = Keyboard.current;
            if (k == null) return;
            if (k.upArrowKey.wasPressedThisFrame) Step?.Invoke(-1);
            if (k.downArrowKey.wasPressedThisFrame) Step?.Invoke(1);
        }
    }

    /// <summary>Tick runs every frame; Stop when the object is disabled or destroyed.</summary>
    internal class Ticker : MonoBehaviour
    {
        public Action Tick, Stop;

        void Update() => Tick?.Invoke();
        void OnDisable() => Stop?.Invoke();
    }
}
