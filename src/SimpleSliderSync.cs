using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A slider with a text box beside it: the box shows the slider's value, and a number typed into
/// the box moves the slider. Every change of the slider raises OnValueChanged.
/// </summary>
public class SimpleSliderSync : MonoBehaviour
{
    public UnityEvent OnValueChanged = new UnityEvent();

    private Slider _slider;

    private InputField _input;

    public float Value
    {
        get { return this.GetSlider().value; }
        set
        {
            this.GetSlider().value = value;
            this.ShowValue(this._slider.value);
        }
    }

    private void Start()
    {
        this.GetSlider();
    }

    /// <summary>
    /// The children are found on first use, since Value can be set before this object is first
    /// enabled.
    /// </summary>
    private Slider GetSlider()
    {
        if (this._slider == null)
        {
            this._slider = base.GetComponentInChildren<Slider>(true);
            this._input = base.GetComponentInChildren<InputField>(true);
            this._slider.onValueChanged.AddListener(this.OnSliderChanged);
            if (this._input != null)
            {
                this._input.onEndEdit.AddListener(this.OnInputEdited);
            }
        }
        return this._slider;
    }

    private void OnSliderChanged(float value)
    {
        this.ShowValue(value);
        this.OnValueChanged.Invoke();
    }

    private void OnInputEdited(string text)
    {
        float value;
        // Text that is not a number puts the current value back in the box; the slider clamps the rest.
        if (float.TryParse(text, out value))
        {
            this._slider.value = value;
        }
        this.ShowValue(this._slider.value);
    }

    private void ShowValue(float value)
    {
        if (this._input != null)
        {
            this._input.text = value.ToString("0.##");
        }
    }
}
