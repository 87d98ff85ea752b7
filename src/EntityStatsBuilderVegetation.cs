/*
 * Builds plant stats: Health starts at 100 within 0 to 500, and MineHealth starts and caps at 1000
 * and raises Mined on change, with a high-priority Die trigger with a max value of 0 on each.
 * External temperature drives body temperature through three derivatives and raises Ignite from a
 * min value read from InitialParametersBuilder. Body temperature has Freeze and Overheat triggers
 * near its limits.
 */
using UnityEngine;

public class EntityStatsBuilderVegetation : EntityStatsBuilder{
	public override void Build(EntityStats entity){
		entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true));
		entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
		entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(100f)
		                      .MaxValue(500f).MinValue(0f)
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetHighPriority().SetupMaxValue(0f))
		                      );
		entity.AddFluidEffect(EEntityFluidEffectType.MineHealth, new StandardEntityFluidEffect(1000f)
		                      .MaxValue(1000f).MinValue(0f)
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die).SetHighPriority().SetupMaxValue(0f))
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Mined).SetTriggerOnChange()) //else it triggers into perpetuity because it never goes below the max
		                      );
		
		// Bounds captured by the derivative lambdas and used in their triggers below.
		var normalTemperatureMin = -888f;
		var normalTemperatureMax = 999f;
		// The first derivative has a min of 999 and adds (x + 888) / 25, so 1024 gives 76.48. The
		// second has a max of -888 and adds (x - 999) / 25. The third, bounded between the two,
		// sets equilibrium at x / 100, so 500 gives 5. The IgnitionPoint value is read once, when
		// Build runs.
		entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect(0, 0)
		                      .VelocityStat()
		                      .MaxValue(3600)
		                      .MinValue(-459.67f)
		                      .AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.BodyTemperature, EEntityEffectFluidModifierType.Continuous, x => (x - normalTemperatureMin)/25f).SetMinValue(normalTemperatureMax))
		                      .AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.BodyTemperature, EEntityEffectFluidModifierType.Continuous, x => (x - normalTemperatureMax)/25f).SetMaxValue(normalTemperatureMin))
		                      .AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.BodyTemperature, EEntityEffectFluidModifierType.Equalibrium, x => x/100).SetMaxValue(normalTemperatureMax).SetMinValue(normalTemperatureMin))
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Ignite).SetupMinValue(InitialParametersBuilder.Get("IgnitionPoint")))
		                      
		                      );
		// Starts at 0 within -100 to 100. Freeze uses a max value of -90 and Overheat a min value
		// of 90.
		entity.AddFluidEffect(EEntityFluidEffectType.BodyTemperature, new StandardEntityFluidEffect(0, 0)
		                      .MaxValue(100).MinValue(-100)
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Freeze).SetupMaxValue(-90))
		                      .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Overheat).SetupMinValue(90))
		                      );
	}
}
