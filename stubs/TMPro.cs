// Stand-in for TextMeshPro (TMPro): labels, the input field and the font asset. Setting
// TMP_InputField.text fires onValueChanged, as in Unity.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left = 513, Center = 514 }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public TextAlignmentOptions alignment = TextAlignmentOptions.Left;
        public TMP_FontAsset font;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public int characterLimit;
        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        string current = "";

        /// <summary>Cut to the character limit; a change fires onValueChanged.</summary>
        public string text
        {
            get => current;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == current) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
