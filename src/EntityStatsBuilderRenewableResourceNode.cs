/*
 * Builds stats in which Damage forwards to Health and RadialDamageProxy forwards to Damage.
 * MineHealth starts and caps at 1000 with a floor of 0, has a Die trigger with a max value of 0,
 * and raises Mined on change. Health itself is not added here.
 */
using UnityEngine;

public class EntityStatsBuilderRenewableResourceNode : EntityStatsBuilder{
	public override void Build(EntityStats entity){
		entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true));
		entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
		
		entity.AddFluidEffect(EEntityFluidEffectType.MineHealth, new StandardEntityFluidEffect(1000f, .5f)
			.MaxValue(1000f).MinValue(0f)
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetupMaxValue(0f))
			.AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Mined).SetTriggerOnChange()) //else it triggers into perpetuity because it never goes below the max
			);
	}
}
