// Stand-in for TextMeshPro: texts and input fields that store what is written to them.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516 }

    public class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Setting text here only stores the string; the real TMP_Text also marks its mesh and
        /// layout for rebuilding.
        /// </summary>
        public virtual string text { get; set; } = "";
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        private string textValue = "";
        public SubmitEvent onValueChanged { get; set; } = new SubmitEvent();

        public string text
        {
            get => textValue;
            set
            {
                string v = value ?? "";
                if (v == textValue) return;
                textValue = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
