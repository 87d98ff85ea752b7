// Stand-in for Unity's UI (UnityEngine.UI): the controls (Button, Toggle, Slider, Scrollbar, InputField), which hold their values and raise their events when code or a test sets them.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    public class Selectable : UIBehaviour
    {
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white };
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        // The checkmark.
        public Graphic graphic;

        // Setting a different value raises onValueChanged with it.
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn != value)
                {
                    _isOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;
        private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // Changing the range or wholeNumbers fits the current value to it again.
        public float minValue
        {
            get { return _minValue; }
            set { _minValue = value; Set(_value); }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; Set(_value); }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set { _wholeNumbers = value; Set(_value); }
        }

        // Clamped to the range (and rounded with wholeNumbers); a change raises onValueChanged.
        public float value
        {
            get { return _value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float fitted = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers)
            {
                fitted = Mathf.Round(fitted);
            }
            if (fitted != _value)
            {
                _value = fitted;
                onValueChanged.Invoke(fitted);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        private float _value;
        private float _size = 0.2f;

        // Position of the handle, 0 to 1.
        public float value
        {
            get { return _value; }
            set { _value = Mathf.Clamp01(value); }
        }

        // Share of the content that is visible, 0 to 1.
        public float size
        {
            get { return _size; }
            set { _size = Mathf.Clamp01(value); }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;

        // Raised with the text when editing ends.
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        // Longest text kept; 0 means no limit.
        public int characterLimit { get; set; }

        public string text
        {
            get { return _text; }
            set
            {
                value ??= string.Empty;
                _text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
            }
        }
    }
}
