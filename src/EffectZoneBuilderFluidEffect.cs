/*
 * Inspector-set builder that EffectZone turns into an EntityEffectFluid. EqualibriumCoeficient
 * becomes the second amount, min and max keep their defaults, and the constructor takes
 * ApplyPositive before ApplyNegative.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class EffectZoneBuilderFluidEffect : HurtMonoBehavior, IEffectZoneBuilder {
	
	public EEntityEffectFluidModifierType ModifierType;
	public bool Compounding;
	public float EqualibriumCoeficient;
	public EEntityFluidEffectType FluidEffectType = EEntityFluidEffectType.ExternalTemperature;
	public bool ApplyNegative = true;
	public bool ApplyPositive = true;
	public float Value = 1;
	
	public IEntityEffect GetEffect(){
		return new EntityEffectFluid(FluidEffectType, ModifierType, Value, EqualibriumCoeficient, Compounding, ApplyPositive, ApplyNegative);
	}
}
