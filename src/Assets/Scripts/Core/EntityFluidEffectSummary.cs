/*
 * Snapshot of a fluid effect: its type, current value and velocity.
 */
using System;
using Util;

namespace Assets.Scripts.Core
{
	public struct EntityFluidEffectSummary
	{
		public EEntityFluidEffectType Type;

		public float Value;

		public float Velocity;
	}
}
