/*
 * Keeps a slider and a text field in step with one float or int setting. With Reverse set, the
 * slider shows maxValue minus the setting: a range of 0 to 10 and a setting of 3 put the slider at
 * 7. Typed values are parsed, clamped to the slider range and stored before the slider moves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OptionsSlider : OptionsComponent
{
	private Slider _slider;

	private InputField _input;

	public bool UseInt;

	public bool Reverse;

	public Vector2 SliderRange;

	protected override void Init()
	{
		this._slider = base.GetComponentInChildren<Slider>();
		this._slider.minValue = this.SliderRange.x;
		this._slider.maxValue = this.SliderRange.y;
		this._slider.wholeNumbers = this.UseInt;
		this._slider.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(this.UpdateFromSlider));
		this._input = base.GetComponentInChildren<InputField>();
		this._input.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.UpdateFromInput));
		this._input.characterLimit = 6;
		this._isInit = true;
	}

	public override void UpdateValueFromConfig()
	{
		if (!this.UseInt)
		{
			float value = (float)this.GetVar();
			// Setting the slider raises its onValueChanged when the value changes, so
			// UpdateFromSlider also runs and writes the value back.
			if (this.Reverse)
			{
				this._slider.value = this._slider.maxValue - value;
			}
			else
			{
				this._slider.value = value;
			}
			// "##.##" keeps up to two decimals with no leading zero: 3.14159 shows as 3.14 and 0.5
			// shows as .5.
			this._input.text = value.ToString("##.##");
		}
		else
		{
			int intValue = (int)this.GetVar();
			this._input.text = intValue.ToString();
			if (this.Reverse)
			{
				intValue = (int)this._slider.maxValue - intValue;
			}
			this._slider.value = intValue;
		}
	}

	public void UpdateFromSlider(float f)
	{
		if (this.Reverse)
		{
			f = this._slider.maxValue - f;
		}
		if (!this.UseInt)
		{
			this.SetVar(f);
		}
		else
		{
			this.SetVar((int)f);
		}
		this._input.text = f.ToString("##.##");
	}

	public void UpdateFromInput(string s)
	{
		if (!this.UseInt)
		{
			float value;
			if (float.TryParse(s, out value))
			{
				// Clamping applies the slider range to the setting before the Reverse flip.
				if (value < this._slider.minValue)
				{
					value = this._slider.minValue;
				}
				else if (value > this._slider.maxValue)
				{
					value = this._slider.maxValue;
				}
				this.SetVar(value);
				if (this.Reverse)
				{
					value = this._slider.maxValue - value;
				}
				this._slider.value = value;
			}
		}
		else
		{
			int intValue;
			if (int.TryParse(s, out intValue))
			{
				if (intValue < this._slider.minValue)
				{
					intValue = (int)this._slider.minValue;
				}
				else if (intValue > this._slider.maxValue)
				{
					intValue = (int)this._slider.maxValue;
				}
				this.SetVar(intValue);
				if (this.Reverse)
				{
					intValue = (int)this._slider.maxValue - intValue;
				}
				this._slider.value = intValue;
			}
		}
	}
}
