/*
 * Describes one machine gauge through delegates for its current value and range, plus a localized
 * label. Color stops, added in any order through chained calls, give the background and foreground
 * colors by blending between the nearest stops around the current value. Clear drops both
 * delegates.
 */
using System.Collections.Generic;
using UnityEngine;

public class MachineBar
{
	public delegate Vector2 Vector2Delegate();
	public delegate float ValueDelegate();
	
	public Vector2Delegate Range;
	public ValueDelegate Value;

	public LocalizedTerm LabelKey;

	public MachineBar(string labelKey, ValueDelegate value, Vector2Delegate range)
	{
		// Keeps the key as a LocalizedTerm so displays can recalculate it when it becomes invalid.
		LabelKey = new LocalizedTerm(labelKey);

		Value = value;
		Range = range;

		_foregroundColors = new List<ColorFloatPair>();
		_backgroundColors = new List<ColorFloatPair>();
	}

	public MachineBar AddForegroundColor(ColorFloatPair color)
	{
		_foregroundColors.Add(color);

		return this;
	}

	public MachineBar AddBackgroundColor(ColorFloatPair color)
	{
		_backgroundColors.Add(color);
		return this;
	}

	private readonly List<ColorFloatPair> _foregroundColors;
	private readonly List<ColorFloatPair> _backgroundColors;
	
	public Color GetBackgroundColor()
	{
		float value = Value();

		return GetColorFromArray(value, _backgroundColors);
	}

	public Color GetForegroundColor()
	{
		float value = Value();

		return GetColorFromArray(value, _foregroundColors);
	}

	private static Color GetColorFromArray(float value, List<ColorFloatPair> list)
	{
		if (list.Count == 0)
		{
			// No stops give a fixed light gray.
			return new Color32(200,200,200,255);
		}

		if (list.Count == 1)
		{
			return list[0].Color;
		}

		ColorFloatPair min = null;
		ColorFloatPair max = null;

		for (int i = 0; i < list.Count; i++)
		{
			var at = list[i];
			// Stops below the value compete for min, keeping the highest; stops at or above
			// compete for max, keeping the lowest.
			if (at.Value < value)
			{
				if (min == null || min.Value < at.Value)
				{
					min = at;
				}
			}
			else if (at.Value >= value)
			{
				if (max == null || max.Value >= at.Value)
				{
					max = at;
				}
			}
		}

		// Beyond every stop the nearest end color is used without blending.
		if (min == null)
		{
			return max.Color;
		}

		if (max == null)
		{
			return min.Color;
		}

		// Stops at 0 (red) and 10 (green) with value 2.5 give 0.25, a quarter of the way to green;
		// a value equal to a stop counts as max and gives exactly its color.
		var percentBetween = (value - min.Value) / (max.Value - min.Value);

		return Color.Lerp(min.Color, max.Color, percentBetween);
	}

	public void Clear()
	{
		Value = null;
		Range = null;
	}
}
