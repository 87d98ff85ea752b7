using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slider and a text box bound to one configuration value. With Reverse, the stored value is
/// maxValue minus the slider position.
/// </summary>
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
		// Typed input is limited to 6 characters.
		this._input.characterLimit = 6;
		this._isInit = true;
	}

	public override void UpdateValueFromConfig()
	{
		if (!this.UseInt)
		{
			float num = (float)this.GetVar();
			if (this.Reverse)
			{
				// The mirror is taken against maxValue only. For example, with range 0..10, stored
				// 3 puts the handle at 7.
				this._slider.value = this._slider.maxValue - num;
			}
			else
			{
				this._slider.value = num;
			}
			// "##.##" drops the leading and trailing zeros. 0.5 shows ".5", and 0 shows an empty
			// box.
			this._input.text = num.ToString("##.##");
		}
		else
		{
			int num2 = (int)this.GetVar();
			this._input.text = num2.ToString();
			if (this.Reverse)
			{
				num2 = (int)this._slider.maxValue - num2;
			}
			this._slider.value = (float)num2;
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
		// The text shows the stored value after un-reversing, not the slider position.
		this._input.text = f.ToString("##.##");
	}

	public void UpdateFromInput(string s)
	{
		if (!this.UseInt)
		{
			float num;
			if (float.TryParse(s, out num))
			{
				// Typed values are clamped to the slider range before being stored. Unparsable
				// text is ignored and stays as typed.
				if (num < this._slider.minValue)
				{
					num = this._slider.minValue;
				}
				else if (num > this._slider.maxValue)
				{
					num = this._slider.maxValue;
				}
				this.SetVar(num);
				if (this.Reverse)
				{
					num = this._slider.maxValue - num;
				}
				this._slider.value = num;
			}
		}
		else
		{
			int num2;
			if (int.TryParse(s, out num2))
			{
				if ((float)num2 < this._slider.minValue)
				{
					num2 = (int)this._slider.minValue;
				}
				else if ((float)num2 > this._slider.maxValue)
				{
					num2 = (int)this._slider.maxValue;
				}
				this.SetVar(num2);
				if (this.Reverse)
				{
					num2 = (int)this._slider.maxValue - num2;
				}
				this._slider.value = (float)num2;
			}
		}
	}
}
