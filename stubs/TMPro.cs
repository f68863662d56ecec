// Stand-in for the TextMeshPro package (TMPro: TextMeshProUGUI, TMP_InputField): UI text and a text input whose
// text change fires onValueChanged.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";

        public override string ToString()
        {
            return "Text \"" + text + "\"" + EnabledSuffix();
        }
    }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>Fired when an edit ends (the start program's `type` sets the text, then invokes this).</summary>
        public SubmitEvent onEndEdit = new SubmitEvent();

        [SerializeField]
        private string m_Text = "";

        /// <summary>Setting a different text fires onValueChanged; the same text does not.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string newText = value ?? "";
                if (newText == m_Text)
                {
                    return;
                }
                m_Text = newText;
                onValueChanged.Invoke(m_Text);
            }
        }

        public override string ToString()
        {
            return "InputField \"" + m_Text + "\"" + InteractableSuffix();
        }
    }
}
