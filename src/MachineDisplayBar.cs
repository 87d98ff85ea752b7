/*
 * Binds a MachineBar to a label, a slider and a value text, reading the bar's delegates every
 * frame for value, colors and range. Clear releases the bar's delegates and stops the updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class MachineDisplayBar : MonoBehaviour
{
	private MachineBar _bar;
	public Text Label;
	public Text Value;

	public Image Background;
	public Image SliderHandle;

	public Slider Slider;

	public void SetData(MachineBar bar)
	{
		_bar = bar;
		Label.text = _bar.LabelKey.String;

		Slider.value = _bar.Value();

		var range = _bar.Range();
		Slider.minValue = range.x;
		Slider.maxValue = range.y;
	}

	void Update()
	{
		if (_bar == null)
		{
			return;
		}

		// The label is refreshed only when its term has become invalid, not on every frame.
		if (!_bar.LabelKey.Valid)
		{
			_bar.LabelKey.Recalculate();
			Label.text = _bar.LabelKey.String;
		}

		var value = _bar.Value();
		Slider.value = value;

		Background.color = _bar.GetBackgroundColor();
		SliderHandle.color = _bar.GetForegroundColor();
		// One decimal place: 3.14159 shows as "3.1".
		Value.text = value.ToString("F1");

		var range = _bar.Range();
		Slider.minValue = range.x;
		Slider.maxValue = range.y;
	}

	public void Clear()
	{
		if(_bar==null)
			return;

		// The bar's delegates are dropped as well, so the bar itself can't be read afterwards.
		_bar.Clear();
		_bar = null;
	}
}
