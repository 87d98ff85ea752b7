/// <summary>
/// Populates an EntityStats with an animal's fluid stats, taking the Health, Energy, Pace, Bravery,
/// Intimidation and Prestige starting values from InitialParametersBuilder and hard-coding the
/// rest. Incoming damage flows through a chain of proxies: the head, heart and stomach proxies are
/// bound to hitboxes and feed PlayerToCreatureDamage, which raises Damaged and passes the impact on
/// to Health. Radial damage skips that chain and reaches Health directly, so it never passes
/// through the proxy that raises Damaged. When Oxygen hits its 0 bound, it applies an Asphyxiating
/// binary effect with a mirrored end event, and that effect continuously applies -2 to Health.
/// </summary>
public class EntityStatsBuilderAnimalNode : EntityStatsBuilder
{
    /// <summary>
    /// Scales impacts on the Head hitbox before they reach PlayerToCreatureDamage, so with the
    /// default of 2 a 10-point hit arrives as 20.
    /// </summary>
    public float HeadshotMultiplier = 2f;


    public override void Build(EntityStats entity)
    {
        // Read once and used as both the starting value and the cap, so the animal spawns at full
        // health.
        float maxHealth = InitialParametersBuilder.Get("Health");
        entity.AddFluidEffect(EEntityFluidEffectType.Health, new StandardEntityFluidEffect(maxHealth, 0.2f).MaxValue(maxHealth).MinValue(0f).AddEventTrigger(
            new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.Die, null).SetHighPriority().SetupMaxValue(0f)));
        entity.AddFluidEffect(EEntityFluidEffectType.PlayerToCreatureDamage, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true).RaiseEventOnImpact(EEntityEventType.Damaged));
        // Body damage goes through PlayerToCreatureDamage rather than straight to Health, so it
        // also raises Damaged.
        entity.AddFluidEffect(EEntityFluidEffectType.DamageProxyBody, new EntityFluidEffectProxy(EEntityFluidEffectType.PlayerToCreatureDamage, true));
        entity.AddFluidEffect(EEntityFluidEffectType.RadialDamageProxy, new EntityFluidEffectProxy(EEntityFluidEffectType.Health, true));
        EntityFluidEffectProxy headProxy = new EntityFluidEffectProxy(EEntityFluidEffectType.PlayerToCreatureDamage, true);
        headProxy.AddImpactMultiplier(entity, HeadshotMultiplier);
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageProxyHead, headProxy, EHitboxItem.Head, EEntityFluidEffectType.PlayerToCreatureDamage);
        EntityFluidEffectProxy chestProxy = new EntityFluidEffectProxy(EEntityFluidEffectType.PlayerToCreatureDamage, true);
        // Heart hits use a fixed multiplier of 2 that HeadshotMultiplier does not affect.
        chestProxy.AddImpactMultiplier(entity, 2f);
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageProxyHeart, chestProxy, EHitboxItem.Heart, EEntityFluidEffectType.PlayerToCreatureDamage);
        // Stomach hits are not multiplied and go through DamageProxyBody, then
        // PlayerToCreatureDamage, then Health.
        entity.AddFluidEffectHitboxBound(EEntityFluidEffectType.DamageHitboxProxyStomach, new EntityFluidEffectProxy(EEntityFluidEffectType.DamageProxyBody, true), EHitboxItem.Stomach, EEntityFluidEffectType.PlayerToCreatureDamage);
        entity.AddFluidEffect(EEntityFluidEffectType.Energy, new StandardEntityFluidEffect(InitialParametersBuilder.Get("Energy"), -1f).MinValue(0f));
        entity.AddFluidEffect(EEntityFluidEffectType.Speed, new StandardEntityFluidEffect(0f, 0f).MinValue(0f));
        float speedDrain = InitialParametersBuilder.Get("Pace");
        // Pace's rate comes from the Pace parameter and is bounded by MinVelocity 0 and
        // MaxVelocity 20 rather than by value limits.
        entity.AddFluidEffect(EEntityFluidEffectType.Pace, new StandardEntityFluidEffect(0f, speedDrain).MinVelocity(0f).MaxVelocity(20f).VelocityStat());
        entity.AddFluidEffect(EEntityFluidEffectType.Nutrition, new StandardEntityFluidEffect(80f, -0.03f).MinValue(0f).MaxValue(100f));
        // Ext temperature
        entity.AddFluidEffect(EEntityFluidEffectType.ExternalTemperature, new StandardEntityFluidEffect(0f, 0f).VelocityStat().MaxValue(100f).MinValue(-100f));
        // Air
        entity.AddFluidEffect(EEntityFluidEffectType.Oxygen, new StandardEntityFluidEffect(1f, 0.1f).MaxValue(1f).MinValue(0f).AddEventTrigger(
            new FluidEventTriggerDefinition().SetupStartEvent(EEntityEventType.ApplyEntityEffect, new EntityEffectAddBinaryEffect(EEntityBinaryEffectType.Asphyxiating, new StandardEntityBinaryEffect("S_Buff14").AddEffect(new EntityEffectFluid(EEntityFluidEffectType.Health, EEntityEffectFluidModifierType.Continuous, -2f, 0f, false, true, true)))).SetupMirrorEndEvent().SetupMaxValue(0f)));
        // Creature specific
        entity.AddFluidEffect(EEntityFluidEffectType.Bravery, new StandardEntityFluidEffect(InitialParametersBuilder.Get("Bravery"), 0f).MinValue(0f));
        entity.AddFluidEffect(EEntityFluidEffectType.Intimidation, new StandardEntityFluidEffect(InitialParametersBuilder.Get("Intimidation"), 0f).VelocityStat().MinVelocity(0f));
        entity.AddFluidEffect(EEntityFluidEffectType.Prestige, new StandardEntityFluidEffect(InitialParametersBuilder.Get("Prestige"), 0f).MinValue(0f));
    }
}
