/// <summary>
/// Registers a fir tree's stats: a damage chain, two separate health pools and temperature-driven
/// events. Hitbox-bound proxies forward Head, Chest and foot hits to per-region proxies, and each
/// of these feeds Damage, which feeds Health; RadialDamageProxy joins the chain at Damage. Health
/// falling to its floor of 0 raises a high-priority Die. MineHealth has its own Die trigger at 0
/// and raises Mined whenever it changes. The ExternalTemperature thresholds come from
/// InitialParametersBuilder.
/// </summary>
public class EntityStatsBuilderFir : EntityStatsBuilder
{
    public override void Build(EntityStats entity)
    {
        entity.AddFluidEffect(EEntityFluidEffectType.Damage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true));
        entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.DamageProxyHead, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.DamageProxyBody, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.DamageProxyFeet, new EntityFluidEffectProxy(EEntityFluidEffectType.Damage, true));
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageHitboxProxyHead, new EntityFluidEffectProxy(EEntityFluidEffectType.DamageProxyHead, true), EHitboxItem.Head, EEntityFluidEffectType.Damage);
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageHitboxProxyChest, new EntityFluidEffectProxy(EEntityFluidEffectType.DamageProxyBody, true), EHitboxItem.Chest, EEntityFluidEffectType.Damage);
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageHitboxProxyLeftFoot, new EntityFluidEffectProxy(EEntityFluidEffectType.DamageProxyFeet, true), EHitboxItem.RightFoot, EEntityFluidEffectType.Damage);
        // Starts at 100 but can rise to 500, unlike MineHealth, whose start equals its cap of
        // 1000.
        entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(100f, 0f).MaxValue(500f).MinValue(0f).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetHighPriority().SetupMaxValue(0f)));
        // The Die trigger here lacks SetHighPriority, unlike the one on Health.
        entity.AddFluidEffect(EEntityFluidEffectType.MineHealth, new StandardEntityFluidEffect(1000f, 0f).MaxValue(1000f).MinValue(0f).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetupMaxValue(0f)).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Mined, null).SetTriggerOnChange()));
        // Freeze uses ComfortableTemperatureMin as a max value, while Overheat and Ignite use
        // ComfortableTemperatureMax and IgnitionPoint as min values.
        entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect(0f, 0f).VelocityStat().MaxValue(100f).MinValue(-100f).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Freeze, null).SetupMaxValue(this.InitialParametersBuilder.Get("ComfortableTemperatureMin"))).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Overheat, null).SetupMinValue(InitialParametersBuilder.Get("ComfortableTemperatureMax"))).AddEventTrigger(new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Ignite, null).SetupMinValue(InitialParametersBuilder.Get("IgnitionPoint"))));
    }
}
