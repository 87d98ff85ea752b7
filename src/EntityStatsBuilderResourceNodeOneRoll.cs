/*
 * Builds node stats where radial damage and the mined stat forward to Health with Armor as the
 * default impact offset, and only the mined proxy raises Damaged. Health starts and caps at
 * MineHealth. Any change to Health applies an effect that sets ResetTimer to the ResetTimer field
 * and also raises Damaged, and a third trigger with a min value of MineHealth raises Damaged too.
 */
using UnityEngine;

public class EntityStatsBuilderResourceNodeOneRoll : EntityStatsBuilder{
	public float Armor = 0;
	public float MineHealth = 400;
	public float ResetTimer = 10;
	public EEntityFluidEffectType MinedEffect = EEntityFluidEffectType.MineHealth;
	
	public override void Build(EntityStats entity){
		entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).SetImpactDefaultOffset(Armor));
		entity.AddFluidEffect(MinedEffect, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Damaged).SetImpactDefaultOffset(Armor));
		
		entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(MineHealth)
			.MaxValue(MineHealth)
			.MinValue(0f)
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetHighPriority().SetupMaxValue(0f))
			.AddEventTrigger(new FluidEventTriggerDefinition().SetTriggerOnChange().SetupStartEvent(EEntityEventType.ApplyEntityEffect, 
			                                                                                        new EntityEffectFluid(EEntityFluidEffectType.ResetTimer, EEntityEffectFluidModifierType.SetValuePure, ResetTimer))
			                 .SetupStartEvent(EEntityEventType.Damaged))
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupMinValue(MineHealth).SetupStartEvent(EEntityEventType.Damaged))
			);
		
		// Starts at 0. Its trigger with a max value of 0 applies an effect that sets Health to
		// MineHealth, which makes the node whole again. That effect and the one on Health are each
		// built once, here.
		entity.AddFluidEffect(EEntityFluidEffectType.ResetTimer, new StandardEntityFluidEffect(0, -1f)
			.MaxValue(500f).MinValue(0f)
			.AddEventTrigger(new EventTriggerGroup()
				.Add(new FluidEventTriggerDefinition()
					.SetupMaxValue(0f)
					.SetupStartEvent(EEntityEventType.ApplyEntityEffect, 
					                 new EntityEffectFluid(EEntityFluidEffectType.Health, EEntityEffectFluidModifierType.SetValuePure, MineHealth)))
			)
		);
	}
}
