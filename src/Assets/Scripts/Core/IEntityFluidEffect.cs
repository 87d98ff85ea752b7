namespace Assets.Scripts.Core
{
	/// <summary>
	/// Applies a fluid effect to an <see cref="EntityStats"/>.
	/// </summary>
	public interface IEntityFluidEffect : IEventPublisher
	{
		/// <summary>
		/// The friendly name of the effect.
		/// </summary>
		string FriendlyName { get; set; }

		/// <summary>
		/// Recalculates the effect using the time step.
		/// </summary>
		/// <param name="deltaTime">The time step to integrate on</param>
		void Think(float deltaTime);

		/// <summary>
		/// Adds a continuous impact multiplier to an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		/// <param name="amountPerSecond">The offset to add</param>
		void AddContinuousEffect(object sourceKey, float amountPerSecond);

		/// <summary>
		/// Removes a continuous impact multiplier from an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		bool RemoveContinuousEffect(object sourceKey);

		/// <summary>
		/// Adds an impact multiplier to an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		/// <param name="multiplier">The multiplier to be applied</param>
		/// <param name="compounding">If true the longer this is applied, the stronger it will be; false otherwise</param>
		/// <param name="applyNegative">If true the multiplier will be applied to negative effects</param>
		/// <param name="applyPosite">If true the multiplier will be applied to positive effects</param>
		/// <param name="min">The floor determines the minimum that the effect can reach</param>
		/// <param name="max">The ceiling determines the maximum that the effect can reach</param>
		void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding, bool applyNegative = true, bool applyPosite = true, float min = -3.40282347E+38f, float max = 3.40282347E+38f);

		/// <summary>
		/// Removes an impact multiplier from an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		bool RemoveImpactMultiplier(object sourceKey);

		/// <summary>
		/// Adds an impact offset to an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		/// <param name="offsetPerSecond">The offset to add</param>
		void AddImpactOffset(object sourceKey, float offsetPerSecond);

		/// <summary>
		/// Removes an impact offset from an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		bool RemoveImpactOffset(object sourceKey);

		/// <summary>
		/// Attempts to return the effect to back towards a target value.
		/// </summary>
		void AddEqualibrium(object sourceKey, float targetValue, float halfRate);

		/// <summary>
		/// Removes an equilibrium from an <see cref="EntityFluidEffect"/>.
		/// </summary>
		/// <param name="sourceKey">The source key</param>
		bool RemoveEqualibrium(object sourceKey);

		/// <summary>
		/// Returns the current value of the fluid entity effect.
		/// </summary>
		float GetValue();

		/// <summary>
		/// Sets the absolute value.
		/// </summary>
		void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null);

		/// <summary>
		/// Sets the velocity of the effect.
		/// </summary>
		void SetVelocity(float absoluteValue);

		/// <summary>
		/// Adds a relative value to the value.
		/// </summary>
		float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false);

		/// <summary>
		/// Retuns the velocity of the <see cref="EntityFluidEffect"/>.
		/// </summary>
		float GetVelocity();

		/// <summary>
		/// Copies the value to the previous value member.
		/// </summary>
		void PushValue();

		/// <summary>
		/// Restores the value from the previous value member.
		/// </summary>
		void PopValue();

		/// <summary>
		/// Returns the estimated lower bounded time to reach
		/// a target range based on the velocity and current value.
		/// </summary>
		float GetTimeToRange(float maxValue, float minValue);

		/// <summary>
		/// Returns true if the effect needs to update the owner
		/// based on updated state.
		/// </summary>
		bool NeedsOwnerUpdate();

		/// <summary>
		/// Resets the value to the initial value.
		/// </summary>
		void Reset();

		/// <summary>
		/// Writes necessary state to a bit stream for syncronization.
		/// </summary>
		void WriteToOwnerStream(uLink.BitStream stream);

		/// <summary>
		/// Reads necessary state to a bit stream for syncronization.
		/// </summary>
		void ReadFromOwnerStream(uLink.BitStream stream);

		/// <summary>
		/// This default rate is distinct from GetVelocity, the current velocity, and from
		/// GetRealVelocity, the last known velocity.
		/// </summary>
		float GetDefaultVelocity();

		/// <summary>
		/// This matches the Type of EntityFluidEffectSummary, while GetValue and GetVelocity match
		/// its Value and Velocity fields.
		/// </summary>
		EEntityFluidEffectType GetEffectType();

		/// <summary>
		/// Returns the maximum range for the <see cref="GetValue"/>.
		/// </summary>
		float GetMaxValue();

		/// <summary>
		/// Returns the minimum range for the <see cref="GetValue"/>.
		/// </summary>
		float GetMinValue();

		/// <summary>
		/// Returns the last known velocity.
		/// </summary>
		float GetRealVelocity();

		/// <summary>
		/// If the effect is resettable, the value is restored
		/// to <see cref="EntityFluidEffect.initialValue"/>.
		/// </summary>
		bool ResetOnRespawn { get; }

		/// <summary>
		/// Returns the percentage full of the  <see cref="GetValue"/>
		/// compared to the <see cref="GetMaxValue"/>/
		/// </summary>
		float GetPercentFull();

		/// <summary>
		/// Sets the effect type.
		/// </summary>
		void SetType(EEntityFluidEffectType type);
	}
}
