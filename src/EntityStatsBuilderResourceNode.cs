/*
 * Builds node stats in which Damage forwards to Health and RadialDamageProxy forwards to Damage.
 * Health starts at 500 within 0 to 10000. The mined stat, MineHealth unless MinedEffect is
 * changed, starts and caps at the MineHealth field. Both stats carry a high-priority Die trigger
 * with a max value of 0, and the mined stat also raises Mined on change.
 */
using UnityEngine;

public class EntityStatsBuilderResourceNode : EntityStatsBuilder{
	public float MineHealth = 400;
	public EEntityFluidEffectType MinedEffect = EEntityFluidEffectType.MineHealth;

	public override void Build(EntityStats entity){
		entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true));
		entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
		
		entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(500f)
			.MaxValue(10000f).MinValue(0f)
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetHighPriority().SetupMaxValue(0f))
			);
		
		entity.AddFluidEffect(MinedEffect, new StandardEntityFluidEffect(MineHealth)
			.MaxValue(MineHealth)
			.MinValue(0f)
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetHighPriority().SetupMaxValue(0f))
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Mined).SetTriggerOnChange()) //else it triggers into perpetuity because it never goes below the max
			);
	}
}
