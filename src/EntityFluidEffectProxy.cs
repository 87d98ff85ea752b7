using System;
using System.Collections.Generic;
using Meldatec.EntityEffects;
using Meldatec.EntityEffects.FluidEffectComponents;
using Meldatec.EntityEffects.FluidEffectComponents.Velocity;
using Rewired;
using uLink;
using Utility;


public class EntityFluidEffectProxy : IEventPublisher, IEntityFluidEffect {
    /// <summary>
    /// Keyed by source object: AddImpactMultiplier with an existing key replaces that source's
    /// entry, so one source never stacks with itself.
    /// </summary>
    private readonly   Dictionary<object, FluidEffectImpactMultiplier> _impactMultipliers = new Dictionary<object, FluidEffectImpactMultiplier>();
    /// <summary>
    /// Flat offsets keyed by source. SetImpactDefaultOffset stores its own entry under the proxy
    /// itself as the key.
    /// </summary>
    private readonly   Dictionary<object, float>                       _impactOffsets = new Dictionary<object, float>();
    private readonly   EEntityFluidEffectType _proxyTarget;
    /// <summary>
    /// Created once and reused by every AddValue call; it always carries _applier as its Data.
    /// </summary>
    private readonly   EntityEventData        _eventData;
    /// <summary>
    /// Shared across calls. SetAmount overwrites it each time, so a subscriber that holds on to the
    /// event or the applier sees later amounts.
    /// </summary>
    private readonly   EntityEffectFluid      _applier;
    /// <summary>
    /// Null unless RaiseEventOnImpact was called; once set, AddValue also publishes this event with
    /// the final float as Data.
    /// </summary>
    private            EntityEventData        _eventDataOnChange;
    /// <summary>
    /// Set only by SetType, which EntityStats.AddFluidEffect calls. It is stamped into
    /// LastEffectSource and returned by GetEffectType, and it can differ from _proxyTarget, the
    /// type the applier acts on.
    /// </summary>
    private            EEntityFluidEffectType _type;

    public EntityFluidEffectProxy(EEntityFluidEffectType proxyTarget, bool applyProxyWithMods) {
        _proxyTarget = proxyTarget;

        _eventData = new EntityEventData {EventType = EEntityEventType.ApplyEntityEffect};
        // applyProxyWithMods selects the Modified modifier type for the applier; otherwise it uses
        // Flat.
        _applier = new EntityEffectFluid(_proxyTarget, applyProxyWithMods ? EEntityEffectFluidModifierType.Modified : EEntityEffectFluidModifierType.Flat);
        _eventData.Data = _applier;

        _eventDataOnChange = null;
    }

    #region IEventPublisher implementation

    public event EventPublished OnEventPublished;

    #endregion

    public string FriendlyName { get; set; }

    /// <summary>
    /// EntityStats.Think calls this on each fluid effect in its list; the proxy has no state to
    /// advance.
    /// </summary>
    public void Think(float deltaTime) { }

    /// <summary>
    /// Returns this so the call can chain with SetImpactDefaultOffset. A second call replaces the
    /// earlier event type.
    /// </summary>
    public EntityFluidEffectProxy RaiseEventOnImpact(EEntityEventType eventType) {
        _eventDataOnChange = new EntityEventData {EventType = eventType};
        return this;
    }

    /// <summary>
    /// Works in two passes. First, each non-compounding multiplier that passes the sign filter
    /// contributes value*Value, all measured against the original value, and the sum is added once.
    /// Then each compounding multiplier scales the running value. Example: 10 with flat 0.5 and
    /// -0.2 and compounding 0.1 gives sum 5 - 2 = 3, then value 13, then 13 + 1.3 = 14.3.
    /// </summary>
    private void ApplyImpactMultipliers(ref float value) {
        var sum = 0f;
        foreach (var multiplier in _impactMultipliers) {
            var val = multiplier.Value;
            // Skips a multiplier that is disabled for the value's sign. A value of exactly 0
            // passes the filter, but its product is 0.
            if ((!val.ApplyNegative && value < 0f) || (!val.ApplyPositive && value > 0)) {
                continue;
            }

            if (!val.Compounding) {
                sum += value * val.Value;
            }
        }

        value += sum;
        foreach (var multiplier in _impactMultipliers) {
            var val = multiplier.Value;
            // This filter tests the value after the flat pass, so a flat multiplier that flips the
            // sign changes which compounding multipliers apply.
            if ((!val.ApplyNegative && value < 0f) || (!val.ApplyPositive && value > 0)) {
                continue;
            }

            if (val.Compounding) {
                value += value * val.Value;
            }
        }
    }

    /// <summary>
    /// When both flags are set, multipliers run before offsets, so offsets act on the scaled
    /// amount. The return value is the amount that was actually published.
    /// </summary>
    public float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false) {
        if (applyImpactMultipliers)
            ApplyImpactMultipliers(ref relativeValue);

        if (applyImpactOffsets)
            ApplyImpactOffsets(ref relativeValue);

        _applier.SetAmount(relativeValue);
        PublishEvent(_eventData, sourceData);
        if (_eventDataOnChange != null) {
            // The final amount goes into the caller's sourceData before the second event, so both
            // sourceData and the event Data carry it.
            if (sourceData != null)
                sourceData.Value = relativeValue;
            _eventDataOnChange.Data = relativeValue;
            PublishEvent(_eventDataOnChange, sourceData);
        }

        return relativeValue;
    }

    /// <summary>
    /// Each offset can only pull the value toward zero and stops at zero. An offset with the same
    /// sign as the value, or any offset on 0, does nothing. Example: 5 with offsets -3 then -4
    /// gives 2, then max(-2, 0) = 0.
    /// </summary>
    protected void ApplyImpactOffsets(ref float value) {
        foreach (var offset in _impactOffsets) {
            var impact = offset.Value;
            if ((value > 0f) && (impact < 0f))
                value = Math.Max(value + impact, 0f);
            else if ((value < 0f) && (impact > 0f))
                value = Math.Min(value + impact, 0f);
        }
    }

    /// <summary>
    /// With no subscribers nothing is published, and sourceData keeps its previous
    /// LastEffectSource.
    /// </summary>
    private void PublishEvent(EntityEventData entityEventData, EntityEffectSourceData sourceData) {
        if (OnEventPublished != null) {
            if (sourceData != null) {
                sourceData.LastEffectSource = _type;
            }

            OnEventPublished(entityEventData, sourceData);
        }
    }

    /// <summary>
    /// Keyed by the proxy itself, so repeated calls replace the previous default offset instead of
    /// adding to it.
    /// </summary>
    public EntityFluidEffectProxy SetImpactDefaultOffset(float amount) {
        AddImpactOffset(this, amount);
        return this;
    }

    private void Invalidate() { }


    #region IEntityFluidEffect implementation

    /// <summary>
    /// Invalidate is empty, so the new entry simply takes effect on the next AddValue call that has
    /// applyImpactMultipliers set.
    /// </summary>
    public void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding = false, bool applyNegative = true, bool applyPosite = true, float min = 0, float max = 0) {
        Invalidate();
        _impactMultipliers[sourceKey] = new FluidEffectImpactMultiplier() {
            ApplyNegative = applyNegative,
            ApplyPositive = applyPosite,
            Compounding = compounding,
            Value = multiplier,
        };
    }

    public bool RemoveImpactMultiplier(object sourceKey) {
        Invalidate();
        return _impactMultipliers.Remove(sourceKey);
    }

    public void AddImpactOffset(object sourceKey, float offsetPerSecond) {
        Invalidate();
        _impactOffsets[sourceKey] = offsetPerSecond;
    }

    public bool RemoveImpactOffset(object sourceKey) {
        Invalidate();
        return _impactOffsets.Remove(sourceKey);
    }

    /// <summary>
    /// The proxy holds no value, so this and the other members below that throw must not be reached
    /// through an IEntityFluidEffect that might be a proxy.
    /// </summary>
    public void AddContinuousEffect(object sourceKey, float amountPerSecond) {
        throw new NotSupportedException();
    }

    public bool RemoveContinuousEffect(object sourceKey) {
        throw new NotSupportedException();
    }

    public void AddEqualibrium(object sourceKey, float targetValue, float halfRate) {
        throw new NotSupportedException();
    }

    public bool RemoveEqualibrium(object sourceKey) {
        throw new NotSupportedException();
    }

    public float GetValue() {
        throw new NotSupportedException();
    }

    public void PushValue() {
        throw new NotSupportedException();
    }

    public void PopValue() {
        throw new NotSupportedException();
    }

    public void SetValue(float absoluteValue, EntityEffectSourceData sourceData) {
        throw new NotSupportedException();
    }

    public void SetVelocity(float absoluteValue) {
        throw new NotSupportedException();
    }

    public float GetVelocity() {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A fixed answer that no state of the proxy affects.
    /// </summary>
    public float GetTimeToRange(float maxValue, float minValue) {
        return 999f;
    }

    /// <summary>
    /// Always false, so EntityStats.WriteOwnerUpdate writes the proxy only when forced. The forced
    /// write adds just the type byte, because WriteToOwnerStream and ReadFromOwnerStream here are
    /// empty and so stay aligned with each other.
    /// </summary>
    public bool NeedsOwnerUpdate() {
        return false;
    }

    /// <summary>
    /// EntityStats.ReInitialize therefore calls Reset, which is empty, so multipliers and offsets
    /// survive a respawn.
    /// </summary>
    public bool ResetOnRespawn {
        get { return true; }
    }

    public void Reset() { }

    public float GetPercentFull() {
        throw new NotSupportedException();
    }

    public void WriteToOwnerStream(BitStream stream) { }

    public void ReadFromOwnerStream(BitStream stream) { }

    public float GetDefaultVelocity() {
        throw new NotSupportedException();
    }

    public EEntityFluidEffectType GetEffectType() {
        return _type;
    }

    public float GetMaxValue() {
        return 9999f;
    }

    public float GetMinValue() {
        throw new NotSupportedException();
    }

    public float GetRealVelocity() {
        return 0f;
    }

    #endregion


    /// <summary>
    /// Until this is called, _type holds the enum's default value, and events are stamped with that
    /// value.
    /// </summary>
    public void SetType(EEntityFluidEffectType type) {
        _type = type;
    }
}
