/*
 * Changes one fluid stat of an entity in one of several modes and undoes that change on Remove.
 * Keyed modes (continuous, impact multiplier, impact offset, equilibrium) register an entry under
 * SourceKey, or under this instance when no key is set, and Remove takes back that entry. Add
 * modes change the value directly, and Remove adds the negated amount scaled by the last Apply's
 * weight. Set mode pushes the old value before setting it and pops it on Remove. Apply and Remove
 * resolve the stat the same way, so they must be called with the same hitbox.
 */
using UnityEngine;

public class EntityEffectFluid : IEntityEffect {
	private readonly EEntityEffectFluidModifierType _modifierType;
	private readonly EEntityFluidEffectType _effectType;
	/// <summary>
	/// _amount is scaled by weight on Apply, and _amount2 is used only as the equilibrium's extra
	/// argument.
	/// </summary>
	private float _amount;
	private float _amount2;
	private readonly bool _applyNegative;
	private readonly bool _applyPositive;
	private readonly bool _compounding;
	/// <summary>
	/// These bounds go only to impact multipliers, and the defaults leave them open.
	/// </summary>
	private readonly float _targetMaxValue;
	private readonly float _targetMinValue;
	/// <summary>
	/// A single value for the whole instance: after applying to several targets with different
	/// weights, each Remove uses the last weight.
	/// </summary>
	private float _appliedWeight = 1;
	/// <summary>
	/// Key for the keyed modes; changing it between Apply and Remove makes Remove look under a
	/// different key.
	/// </summary>
	public object SourceKey;
	/// <summary>
	/// When set, Apply uses this instead of the source data it was given; Remove never uses it.
	/// </summary>
	public EntityEffectSourceData OveriddenSourceData;

	public EntityEffectFluid(EEntityFluidEffectType effectType,
	                         EEntityEffectFluidModifierType modifierType,
	                         float amount = 0,
	                         float amount2 = 0,
	                         bool compounding = false,
	                         bool applyPositive = true,
	                         bool applyNegative = true,
	                         float minValue = float.MinValue,
	                         float maxValue = float.MaxValue){
		
		_effectType = effectType;
		_modifierType = modifierType;
		_amount = amount;
		_amount2 = amount2;
		_compounding = compounding;
		_applyPositive = applyPositive;
		_applyNegative = applyNegative;
		_targetMaxValue = maxValue;
		_targetMinValue = minValue;
	}
	
	/// <summary>
	/// Returns this so the call can be chained after the constructor.
	/// </summary>
	public EntityEffectFluid OverrideSourceData(EntityEffectSourceData data){
		OveriddenSourceData = data;
		return this;
	}

	/// <summary>
	/// The add modes undo by subtracting the current amount times the last Apply's weight, so
	/// changing it between Apply and Remove changes what is taken back.
	/// </summary>
	public void SetAmount(float amount){
		_amount = amount;
	}
	
	public void SetAmount2(float amount2){
		_amount2 = amount2;
	}
	
	public EEntityEffectFluidModifierType GetModifierType(){
		return _modifierType;
	}
	
	public EEntityFluidEffectType GetEffectType(){
		return _effectType;
	}

	public void Apply(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1)
	{
		// A per-hitbox stat is looked up only for the two add modes with a real hitbox, and the
		// entity-wide stat is used when the hitbox has none. All other modes use the entity-wide
		// stat.
		IEntityFluidEffect statToModify = hitbox == EHitboxItem.None || (_modifierType != EEntityEffectFluidModifierType.AddValuePure && _modifierType != EEntityEffectFluidModifierType.AddValueWithMods)
				? target.GetFluidEffect(_effectType)
				: target.GetFluidEffectForHitbox(_effectType, hitbox) ?? target.GetFluidEffect(_effectType);
		sourceData = OveriddenSourceData ?? sourceData;
		if(sourceData != null){
			// Writes the unscaled amount into the source data object, not amount times weight.
			sourceData.Value = _amount;
		}
		// Recorded before the null check, so Apply on a missing stat still changes the weight
		// Remove will use.
		_appliedWeight = weight;

		if (statToModify != null)
		{
			switch (_modifierType)
			{
				case EEntityEffectFluidModifierType.Continuous:
					// Example: amount 2 with weight 0.5 registers 1 under the key.
					statToModify.AddContinuousEffect(SourceKey ?? this, _amount*weight);
					break;
				case EEntityEffectFluidModifierType.ImpactMultiplier:
					// The order is applyNegative then applyPositive, the reverse of the
					// constructor.
					statToModify.AddImpactMultiplier(SourceKey ?? this, _amount*weight, _compounding, _applyNegative, _applyPositive, _targetMinValue, _targetMaxValue);
					break;
				case EEntityEffectFluidModifierType.ImpactOffset:
					statToModify.AddImpactOffset(SourceKey ?? this, _amount*weight);
					break;
				case EEntityEffectFluidModifierType.AddValuePure:
					// Pure passes false for both flags and WithMods passes true.
					statToModify.AddValue(_amount*weight, sourceData, false, false);
					break;
				case EEntityEffectFluidModifierType.AddValueWithMods:
					statToModify.AddValue(_amount*weight, sourceData, true, true);
					break;
				case EEntityEffectFluidModifierType.SetValuePure:
					// The current value is pushed first so that PopValue on Remove can restore it.
					statToModify.PushValue();
					statToModify.SetValue(_amount*weight);
					break;
				case EEntityEffectFluidModifierType.Equalibrium:
					// Only the first amount is weighted, and _amount2 passes as is.
					statToModify.AddEqualibrium(SourceKey ?? this, _amount*weight, _amount2);
					break;
			}
		}
	}

	public void Remove(EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None)
	{
		// On Remove, the stat is chosen the same way as on Apply.
		IEntityFluidEffect statToModify =
			hitbox == EHitboxItem.None || (_modifierType != EEntityEffectFluidModifierType.AddValuePure && _modifierType != EEntityEffectFluidModifierType.AddValueWithMods)
				? target.GetFluidEffect(_effectType)
				: target.GetFluidEffectForHitbox(_effectType, hitbox) ?? target.GetFluidEffect(_effectType);
		if (statToModify != null)
		{
			switch (_modifierType)
			{
				case EEntityEffectFluidModifierType.Continuous:
					statToModify.RemoveContinuousEffect(SourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.ImpactMultiplier:
					statToModify.RemoveImpactMultiplier(SourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.ImpactOffset:
					statToModify.RemoveImpactOffset(SourceKey ?? this);
					break;
				case EEntityEffectFluidModifierType.AddValuePure:
					// Example: amount 10 applied with weight 0.5 added 5, so Remove adds -5.
					statToModify.AddValue(-_amount*_appliedWeight, sourceData, false, false);
					break;
				case EEntityEffectFluidModifierType.AddValueWithMods:
					// Undo passes false for both flags in both add modes.
					statToModify.AddValue(-_amount*_appliedWeight, sourceData, false, false);
					break;
				case EEntityEffectFluidModifierType.SetValuePure:
					statToModify.PopValue();
					break;
				case EEntityEffectFluidModifierType.Equalibrium:
					statToModify.RemoveEqualibrium(SourceKey ?? this);
					break;
			}
		}
	}

	public string GetDescriptionString(){
		var attribute = FluidEffectDescriptionAttribute.GetDescription(_effectType);
		var desc = LocalizationUtilities.TryTranslation(attribute.DescriptionTag);
		// Gives a signed whole number: 3.6 shows "+4", -2 shows "-2" and 0 shows "0".
		var val = _amount.ToString("+#;-#;0");
		switch (_modifierType) {
			case EEntityEffectFluidModifierType.AddValuePure:
			{
				var format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Add Value Pure");
				return string.Format(format, val, desc);
			}
			case EEntityEffectFluidModifierType.AddValueWithMods:
			{
				var format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
				return string.Format(format, val, desc);
			}
			case EEntityEffectFluidModifierType.Continuous:
			{
				string format;
				if (attribute.VelocityStat) {
					format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Continuous Velocity Stat");
				} else {
					format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Default");
				}
				return string.Format(format, val, desc);
			}
			case EEntityEffectFluidModifierType.Equalibrium:
			{
				var format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Equalibrium");
				return string.Format(format, val, desc);
			}
			case EEntityEffectFluidModifierType.ImpactMultiplier:
			{
				// Example: -0.25 gives "25" with the debuff text, and 1.5 gives "150" with the
				// buff text.
				var amountPercent = Mathf.Abs(_amount*100).ToString("00");
				string format;
				if (_amount < 0) {
					format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Debuff");
				} else {
					format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Multiplier Buff");
				}
				return string.Format(format, amountPercent, desc);
			}
			case EEntityEffectFluidModifierType.ImpactOffset:
			{
				var format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Impact Offset");
				return string.Format(format, val, desc);
			}
			case EEntityEffectFluidModifierType.SetValuePure:
			{
				var format = LocalizationUtilities.TryTranslation("EntityStats/DescriptionFormats/Set Value Pure");
				return string.Format(format, val, desc);
			}
			// A mode with no case here has an empty description.
			default :{
				return string.Empty;
			}
		}
	}

	public void SetSourceKey(object state){
		SourceKey = state;
	}
	
	#region IEntityEffect implementation
	
	public void Apply(EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1f){
		// Passes None source data, which an override set through OverrideSourceData still
		// replaces.
		Apply(target, EntityEffectSourceData.None, hitbox, weight);
	}
	
	public void Remove(EntityStats target, EHitboxItem hitbox = EHitboxItem.None){
		Remove(target, EntityEffectSourceData.None, hitbox);
	}
	
	/// <summary>
	/// The raw amount, without weight.
	/// </summary>
	public float GetValue(){
		return _amount;
	}
	#endregion
}
