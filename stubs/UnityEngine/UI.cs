// Stand-in for the Unity engine's UI components (UnityEngine.UI: Selectable, Button, Toggle, Slider, Dropdown,
// Image, RawImage, RectMask2D), with the engine's rule that a value change fires onValueChanged.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of the components that draw: a tint colour.</summary>
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        internal static string Number(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }

        internal static string NameOf(Object asset)
        {
            return asset == null ? "none" : "\"" + asset.name + "\"";
        }
    }

    public class Image : Graphic
    {
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        public Sprite sprite;
        public FillMethod fillMethod = FillMethod.Radial360;
        public int fillOrigin;

        [SerializeField]
        private float m_FillAmount = 1f;

        /// <summary>Share of the image shown, kept in 0..1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Math.Clamp(value, 0f, 1f); }
        }

        /// <summary>
        /// Unity's Object.ToString gives the object's name and type, but the ToString overrides in
        /// this stub build a line from the component's fields instead, such as the sprite name and
        /// a fill below 1.
        /// </summary>
        public override string ToString()
        {
            string state = "Image sprite=" + NameOf(sprite);
            if (m_FillAmount < 1f)
            {
                state += " fill=" + Number(m_FillAmount);
            }
            return state + EnabledSuffix();
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture;

        public override string ToString()
        {
            return "RawImage texture=" + NameOf(texture) + EnabledSuffix();
        }
    }

    public class RectMask2D : UIBehaviour
    {
        public override string ToString()
        {
            return "RectMask2D" + EnabledSuffix();
        }
    }

    /// <summary>Base of the controls the player can use.</summary>
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>Whether the control accepts input (the start program checks it, with IsActive, before a click).</summary>
        public bool IsInteractable()
        {
            // Only the interactable field is read here, whereas Unity's Selectable.IsInteractable
            // also returns false when an enclosing CanvasGroup disallows interaction.
            return interactable;
        }

        internal string InteractableSuffix()
        {
            return (interactable ? "" : " interactable=false") + EnabledSuffix();
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public override string ToString()
        {
            return "Button interactable=" + (interactable ? "true" : "false") + EnabledSuffix();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        /// <summary>Setting a new value fires onValueChanged; setting the same value does not.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public override string ToString()
        {
            return "Toggle isOn=" + (m_IsOn ? "true" : "false") + InteractableSuffix();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();

        [SerializeField]
        private float m_Value;

        /// <summary>Kept within minValue..maxValue and rounded with wholeNumbers; a change fires onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set
            {
                float newValue = Math.Clamp(value, Math.Min(minValue, maxValue), Math.Max(minValue, maxValue));
                if (wholeNumbers)
                {
                    newValue = (float)Math.Round(newValue);
                }
                if (newValue == m_Value)
                {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>The value as a fraction of the range (0 when the range is empty).</summary>
        public float normalizedValue
        {
            get
            {
                if (Math.Abs(maxValue - minValue) < 1e-6f)
                {
                    return 0f;
                }
                return Math.Clamp((m_Value - minValue) / (maxValue - minValue), 0f, 1f);
            }
        }

        public override string ToString()
        {
            return "Slider value=" + Graphic.Number(m_Value) + " (" + Graphic.Number(minValue) + ".."
                + Graphic.Number(maxValue) + ")"
                + InteractableSuffix();
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        [SerializeField]
        private int m_Value;

        /// <summary>
        /// Index of the chosen option, kept within the options; a change fires onValueChanged. With no options
        /// a set is ignored.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (options == null || options.Count == 0)
                {
                    return;
                }
                int newValue = Math.Clamp(value, 0, options.Count - 1);
                if (newValue == m_Value)
                {
                    return;
                }
                m_Value = newValue;
                onValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>Removes every option; the value goes back to 0 without firing.</summary>
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> newOptions)
        {
            foreach (string text in newOptions)
            {
                options.Add(new OptionData(text));
            }
        }

        public override string ToString()
        {
            string shown = m_Value >= 0 && options != null && m_Value < options.Count ? options[m_Value].text : "";
            return "Dropdown value=" + m_Value + " \"" + shown + "\" (" + (options == null ? 0 : options.Count)
                + " options)" + InteractableSuffix();
        }
    }
}
