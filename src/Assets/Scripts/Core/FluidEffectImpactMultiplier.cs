using Util;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Describes an impact multiplier aplied to a
	/// <see cref="EntityFluidEffect">fluid effect</see>.
	/// </summary>
	public struct FluidEffectImpactMultiplier
	{
		public float Value;

		public bool Compounding;

		public bool ApplyPositive;

		public bool ApplyNegative;

		/// <summary>
		/// MinValue and MaxValue default to 0 here, unlike the float extremes AddImpactMultiplier
		/// defaults to.
		/// </summary>
		public float MinValue;

		public float MaxValue;
	}
}
