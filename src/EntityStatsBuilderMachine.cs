/// <summary>
/// Registers a machine's stats: health with Unhealthy and Die thresholds, Damage and Repair proxies
/// that raise matching events, and a body temperature that follows the external temperature. Health
/// and HeatTolerance are read while Build runs. BodyTemperatureChaseSpeed is instead read by the
/// derivative lambda each time it is invoked, so later changes to it still take effect.
/// </summary>
public class EntityStatsBuilderMachine : EntityStatsBuilder
{
    public float Health = 3000f;

    public float ColdProtection = 0;

    public float HeatProtection = 0;

    public float HeatTolerance = 1000f;

    public float BodyTemperatureChaseSpeed = 0.2f;


    public override void Build(EntityStats entity)
    {
        // Unhealthy is tied to half of Health, so the default of 3000 gives a threshold of 1500;
        // Die sits at 0.
        entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(Health, 0f).MaxValue(Health).MinValue(0f).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Unhealthy, null).SetupMaxValue(Health / 2f)).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetHighPriority().SetupMaxValue(0f)));
        entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Damaged));
        entity.AddFluidEffect(EEntityFluidEffectType.Repair, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Repaired));
        //==ExtTemperature===
        entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect(0f, 0f).VelocityStat().MaxValue(3600f).MinValue(-459.67f)
           .AddFluidDerivative(new FluidDerivativeTriggerDefinition(EEntityFluidEffectType.BodyTemperature, EEntityEffectFluidModifierType.Equalibrium, (float x) => BodyTemperatureChaseSpeed)));
        // Starts at 18, and the Die trigger uses HeatTolerance (1000 by default) as a min value.
        entity.AddFluidEffect(EEntityFluidEffectType.BodyTemperature, new StandardEntityFluidEffect(18f, 0f).MaxValue(3600f).MinValue(-459.67f)
            .AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetHighPriority().SetupMinValue(HeatTolerance)));
        entity.AddFluidEffect(EEntityFluidEffectType.OilStorage, new StandardEntityFluidEffect(0f, 0f).MaxValue(10f).MinValue(0f));
        entity.AddFluidEffect(EEntityFluidEffectType.Wind, new StandardEntityFluidEffect(0f, -0.3f).MinValue(0f).MaxValue(1f));
        entity.AddFluidEffect(EEntityFluidEffectType.Dampness, new StandardEntityFluidEffect(0f, -0.3f).MinValue(0f).MaxValue(1f));
        // Radial damage enters at Damage, so it raises Damaged like direct hits.
        entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
    }
}
