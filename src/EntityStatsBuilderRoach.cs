/*
 * Builds this entity's stats: Health with damage, radial, creature-to-player and repair proxies,
 * plus external and body temperature, dampness, wind, oil storage, and engine, weight, armor,
 * speed, traction, turn and fuel stats. Storage capacity is added only when an IStorable is on the
 * object. Fluid derivatives link some stats, so external temperature drives body temperature by
 * equilibrium and dampness feeds traction through an impact multiplier.
 */
using UnityEngine;
using Assets.Scripts.Core;

public class EntityStatsBuilderRoach : EntityStatsBuilder{
	public float ColdProtection = 0f;
	public float HeatProtection = 0f;
	public float HeatTolerance = 1000f;
	public float BodyTemperatureChaseSpeed = .2f;
	public float InitialWeight = 500f;
	
	public override void Build(EntityStats entity){
		entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(3000f, 50)
			.MaxValue(3000f).MinValue(0f)
			.VisibleRange(0,99).DangerRange(0,20));
		// Radial and creature-to-player damage go through Damage rather than straight to Health,
		// and Repair raises Repaired.
		entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Damaged));
		entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
		entity.AddFluidEffect(EEntityFluidEffectType.CreatureToPlayerDamage, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
		entity.AddFluidEffect(EEntityFluidEffectType.Repair, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Repaired));
		
		// The derivative lambda ignores its input and reads BodyTemperatureChaseSpeed each time it
		// runs, so later edits to the field are picked up.
		entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect()
			.VelocityStat()
			.MaxValue(3600).MinValue(-459.67f).AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.BodyTemperature, EEntityEffectFluidModifierType.Equalibrium, x=>BodyTemperatureChaseSpeed))
			);

		entity.AddFluidEffect(EEntityFluidEffectType.BodyTemperature, new StandardEntityFluidEffect(18).MaxValue(3600).MinValue(-459.67f));

		// Mathf.Lerp clamps its input to 0 to 1: 0 gives a traction multiplier of 0.7, 0.5 gives
		// 0.85 and 1 gives 1.
		entity.AddFluidEffect(EEntityFluidEffectType.Dampness, new StandardEntityFluidEffect(0f, -.3f)
		                      .AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.Traction, EEntityEffectFluidModifierType.ImpactMultiplier, x => Mathf.Lerp(.7f, 1f, x)))
		                      .MinValue(0).MaxValue(1));
		
		entity.AddFluidEffect(EEntityFluidEffectType.EnginePower, new StandardEntityFluidEffect()
		                      .VelocityStat()
		                      .MinValue(0));
		entity.AddFluidEffect(EEntityFluidEffectType.Weight, new StandardEntityFluidEffect(0, InitialWeight).VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.VehicleArmor, new StandardEntityFluidEffect().VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.TopSpeed, new StandardEntityFluidEffect().VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.Traction, new StandardEntityFluidEffect().VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.TurnSpeed, new StandardEntityFluidEffect().VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.FuelConsumption, new StandardEntityFluidEffect().VelocityStat());
		entity.AddFluidEffect(EEntityFluidEffectType.OilStorage, new StandardEntityFluidEffect().MaxValue(10).MinValue(0));
		
		entity.AddFluidEffect(EEntityFluidEffectType.Wind, new StandardEntityFluidEffect(0f, -.3f)
		                      .MinValue(0).MaxValue(1));

		IStorable storable = GetComponent<IStorable>();
		if(storable != null){
			// Capacity is cut to an int, so 12.7 becomes 12. That whole number is used as the
			// start value, the second argument and the minimum velocity.
			var baseCapacity = (int) storable.GetDefaultCapacity();
			entity.AddFluidEffect(EEntityFluidEffectType.StorageCapacity, new StandardEntityFluidEffect((float) baseCapacity, (float) baseCapacity)
			                      .VelocityStat().MaxVelocity(500f).MinVelocity(baseCapacity));
		}
	}
}
