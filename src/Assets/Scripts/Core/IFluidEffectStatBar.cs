/*
 * Values a stat bar draws from: value, velocity, range and time to reach it, danger bounds, name,
 * icon, colour and a visibility check.
 */
using UnityEngine;

namespace Assets.Scripts.Core
{
	public interface IFluidEffectStatBar
	{
		string GetDisplayName();
		bool IsInVisibleRange();
		float GetValue();
		string GetIcon();
		float GetVelocity();
		float GetTimeToRange(float maxValue, float minValue);
		float GetMaxDanger();
		float GetMinDanger();
		Color GetColor();
		float GetMaxValue();
		float GetMinValue();
		float GetRealVelocity();
	}
}
