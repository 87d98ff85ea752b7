/*
 * Models one entity stat as a float value that changes over time. On the server, Think sums
 * continuous effects into a velocity, scales it by impact multipliers, adds the pull of equilibria
 * and integrates the result into a clamped value. On both sides, Think derives a smoothed observed
 * velocity and runs trigger groups, while every SetValue runs instant triggers; both routes
 * publish event groups through OnEventPublished. Setters return this so a definition can be
 * chained, and a dirty flag tells the owner sync when to write value and velocity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using uLink;
using UnityEngine;
using Network = uLink.Network;
using BitStream = uLink.BitStream;

public class StandardEntityFluidEffect : IEventPublisher, IFluidEffectStatBar, IEntityFluidEffect
{
    public event EventPublished OnEventPublished;
    public string FriendlyName { get; set; }

    private readonly List<EventTriggerGroup> _triggerGroups;
    
    /// <summary>
    /// Per-second rates keyed by source; the key this holds the default velocity and is restored by
    /// Reset.
    /// </summary>
    private readonly Dictionary<object, float> _continuousEffects;
    /// <summary>
    /// Key is the target value, Value is the per-second rate Think uses to move toward it.
    /// </summary>
    private readonly Dictionary<object, KeyValuePair<float, float>> _equalibriumEffects;
    private readonly Dictionary<object, FluidEffectImpactMultiplier> _impactMultipliers;
    private readonly Dictionary<object, float> _impactOffsets;
    /// <summary>
    /// High-priority and on-change triggers, checked on every SetValue rather than once per Think.
    /// </summary>
    private readonly List<FluidEventTriggerDefinition> _changeTriggers;
    private readonly List<FluidDerivativeTriggerDefinition> _fluidDerivativeTriggers;
    private readonly Stack<float> _valueStack;
    /// <summary>
    /// Largest positive and most negative requested change since the last Think, with their
    /// sources; Think picks one as the event source and then clears them.
    /// </summary>
    private float _lastPositiveValueSourceDataImpact;
    private EntityEffectSourceData _lastPositiveValueSourceData;
    private float _lastNegativeValueSourceDataImpact;
    private EntityEffectSourceData _lastNegativeValueSourceData;
    private EntityEffectSourceData _localEventSourceData;
    private float _value;
    private float _maxValue;
    private float _minValue;
    private float _velocityCache;
    /// <summary>
    /// Set when effects or multipliers change, so CalcVelocity recomputes _velocityCache;
    /// SetVelocity and ReadFromOwnerStream clear it.
    /// </summary>
    private bool _dirtyVelocity;
    private bool _needsOwnerUpdate;
    private readonly float _defaultVelocity;
    private readonly float _defaultValue;
    private float _minVelocity;
    private float _maxVelocity;
    private bool _velocityStat;
    /// <summary>
    /// Starts inverted (max below min), so IsInVisibleRange is false until VisibleRange is called;
    /// the danger pair starts the same way.
    /// </summary>
    private float _visibleMax = float.MinValue;
    private float _visibleMin = float.MaxValue;
    private float _dangerMax = float.MinValue;
    private float _dangerMin = float.MaxValue;
    /// <summary>
    /// Value at the end of the previous Think, used to measure observed velocity and to pick the
    /// event source.
    /// </summary>
    private float _oldValue;
    /// <summary>
    /// Change made directly on a client since the last Think; subtracted so observed velocity
    /// reflects only the drift.
    /// </summary>
    private float _directValueChange;
    private float _rollingVelocityAverage;
    private float _lastInstantVelocity;
    public string Icon = "SkullandCrossbones";
    private Color _color = Color.red;
    private EEntityFluidEffectType _type;
    private bool _displayInCharacterWindow;

    /// <summary>
    /// Value and velocity start unbounded. Reset runs while every trigger list is still empty, so
    /// construction publishes no events.
    /// </summary>
    public StandardEntityFluidEffect(float defaultValue = 0f, float defaultVelocity = 0f)
    {
        _defaultVelocity = defaultVelocity;
        _defaultValue = defaultValue;
        _equalibriumEffects = new Dictionary<object, KeyValuePair<float, float>>();
        _continuousEffects = new Dictionary<object, float>();
        _impactMultipliers = new Dictionary<object, FluidEffectImpactMultiplier>();
        _fluidDerivativeTriggers = new List<FluidDerivativeTriggerDefinition>();
        _impactOffsets = new Dictionary<object, float>();
        _changeTriggers = new List<FluidEventTriggerDefinition>();
        _triggerGroups = new List<EventTriggerGroup>();
        _valueStack = new Stack<float>();
        _maxValue = float.MaxValue;
        _minValue = float.MinValue;
        _maxVelocity = float.MaxValue;
        _minVelocity = float.MinValue;
        ResetOnRespawn = true;
        Reset();
        _localEventSourceData = new EntityEffectSourceData();
    }

    public void Reset()
    {
        _continuousEffects.Clear();
        // The stat keeps its own default velocity under the key this; other sources' rates are
        // dropped.
        _continuousEffects[this] = _defaultVelocity;
        SetValue(_defaultValue);
        // Impact multipliers are cleared, but impact offsets and equilibria survive a reset.
        _impactMultipliers.Clear();
        _dirtyVelocity = true;
        _needsOwnerUpdate = true;
        CalcVelocity();
        _rollingVelocityAverage = 0f;
        _oldValue = _defaultValue;
        foreach (var trigger in _changeTriggers)
        {
            trigger.IsActive = false;
        }
        foreach (var triggerGroup in _triggerGroups)
        {
            triggerGroup.CurrentlyActive = null;
            foreach (var fluidEventTriggerDefinition in triggerGroup.Triggers)
            {
                fluidEventTriggerDefinition.IsActive = false;
            }
        }
        foreach (var fluidDerivativeTriggerDefinition in _fluidDerivativeTriggers)
        {
            fluidDerivativeTriggerDefinition.IsActive = false;
        }
    }

    public float GetPercentFull()
    {
        // Divides by the range width without subtracting the minimum, e.g. min 0, max 100, value
        // 25 gives 0.25. With unbounded limits the width overflows to infinity and the result is
        // 0.
        return _value / (_maxValue - _minValue);
    }

    public void Think(float deltaTime)
    {
        // Only the server integrates; clients receive value and velocity through
        // ReadFromOwnerStream.
        if (Network.isServer)
        {
            CalcVelocity();
            if (!_velocityStat)
            {
                float equalibriumEffect = 0f;
                foreach (var effect in _equalibriumEffects)
                {
                    var difference = (effect.Value.Key - _value);
                    // Each equilibrium adds its rate toward the target, or the raw difference once
                    // within one step. Example: target 100, rate 10, deltaTime 0.5: at value 50 it
                    // adds 10 and moves 5; at 99 it adds 1 and moves 0.5.
                    if (Mathf.Abs(difference) < effect.Value.Value * deltaTime)
                    {
                        equalibriumEffect += difference;
                    }
                    else
                    {
                        equalibriumEffect += (difference > 0 ? 1 : -1) * effect.Value.Value;
                    }
                }

                SetValue(_value + (_velocityCache + equalibriumEffect) * deltaTime, EntityEffectSourceData.StatRelated);
            }
            else
            {
                // A velocity stat stores its velocity as the value directly, skipping the clamp
                // and instant triggers of SetValue.
                _value = _velocityCache;
            }
            ApplyFluidDerivatives(_value);
        }

        var fluidVelocity = (_value - _oldValue - _directValueChange) / deltaTime;
        // A sample differing from the previous one by 5 or more is not blended, but becomes the
        // new reference. Example: average 0, sample 10 after a sample of 8 gives 0 + 0.4 × 10 = 4.
        if (Mathf.Abs(_lastInstantVelocity - fluidVelocity) < 5f)
        {
            _rollingVelocityAverage = Mathf.Lerp(_rollingVelocityAverage, fluidVelocity, 0.4f);
        }
        _lastInstantVelocity = fluidVelocity;
        _directValueChange = 0;
        var newValue = _value;
        // Because ?? binds tighter than ?:, the StatRelated fallback applies only when the value
        // did not rise; on a rise the positive source is passed even if null.
        var sourceData = _value > _oldValue ? _lastPositiveValueSourceData : _lastNegativeValueSourceData ?? EntityEffectSourceData.StatRelated;
        TriggerEventGroups(newValue, sourceData);
        _oldValue = _value;
        _lastPositiveValueSourceData = null;
        _lastNegativeValueSourceData = null;
        _lastPositiveValueSourceDataImpact = 0f;
        _lastNegativeValueSourceDataImpact = 0f;
    }

    /// <summary>
    /// Runs only the groups meant for this side. Within a group, the first satisfied trigger wins:
    /// an earlier active trigger that fails is ended, an active winner repeats after RetriggerTime,
    /// and a new winner ends the old one before starting.
    /// </summary>
    protected void TriggerEventGroups(float newValue, EntityEffectSourceData sourceData = null)
    {
        var time = Time.time;
        for (var index1 = 0; index1 < _triggerGroups.Count; index1++)
        {
            var group = _triggerGroups[index1];
            if (group.RunClientSide ^ Network.isClient)
            {
                continue;
            }
            for (var index = 0; index < group.Triggers.Count; index++)
            {
                var trigger = group.Triggers[index];
                if (!IsTriggerSatisfied(trigger, newValue, sourceData))
                {
                    if (group.CurrentlyActive == trigger)
                    {
                        EndTrigger(trigger, sourceData);
                        group.CurrentlyActive = null;
                    }
                    continue;
                }

                if (group.CurrentlyActive == trigger)
                {
                    if (time - trigger.LastRetrigger > trigger.RetriggerTime)
                    {
                        ReTrigger(trigger, sourceData);
                        trigger.LastRetrigger = time;
                    }
                    break;
                }

                if (group.CurrentlyActive != null)
                {
                    EndTrigger(group.CurrentlyActive, sourceData);
                }
                StartTrigger(trigger, sourceData);
                group.CurrentlyActive = trigger;
                
                break;
            }
        }
    }

    private void StartTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.StartEvent != null)
        {
            PublishEvent(trigger.StartEvent, sourceData);
        }
        trigger.IsActive = true;
    }

    private void ReTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.RepeatEvent != null)
        {
            PublishEvent(trigger.RepeatEvent, sourceData);
        }
    }

    private void EndTrigger(FluidEventTriggerDefinition trigger, EntityEffectSourceData sourceData)
    {
        if (trigger.EndEvent != null)
        {
            PublishEvent(trigger.EndEvent, sourceData);
        }
        trigger.IsActive = false;
    }

    /// <summary>
    /// Velocity triggers need both the current value and the smoothed velocity; time triggers use
    /// the predicted time to reach their range; others test newValue.
    /// </summary>
    public bool IsTriggerSatisfied(FluidEventTriggerDefinition trigger, float newValue, EntityEffectSourceData sourceData)
    {
        if (trigger.VelocityTrigger)
        {
            return trigger.SatisifedBy(_value) && trigger.SatisifedByVelocity(_rollingVelocityAverage);
        }
        if (trigger.TimeTrigger)
        {
            var time = GetTimeToRange(trigger.MaxValue, trigger.MinValue);
            return trigger.SatisifedByTime(time);
        }
        return trigger.SatisifedBy(newValue);
    }

    /// <summary>
    /// Overwrites sourceData.Value with the change. Repeat events go out without a source, so
    /// PublishEvent falls back to _localEventSourceData.
    /// </summary>
    protected void TriggerEventsInstant(float newValue, float oldValue, EntityEffectSourceData sourceData = null)
    {
        if (sourceData != null)
        {
            sourceData.Value = newValue - oldValue;
        }
        var time = Time.time;
        for (var index = 0; index < _changeTriggers.Count; index++)
        {
            var trigger = _changeTriggers[index];
            if (trigger.RepeatEvent != null && trigger.IsActive && time - trigger.LastRetrigger > trigger.RetriggerTime)
            {
                PublishEvent(trigger.RepeatEvent);
                trigger.LastRetrigger = time;
            }
            // Reads as (satisfied, inactive and not on-change) or (on-change and the value
            // changed). On-change triggers are left inactive, so they fire on every change.
            if (trigger.SatisifedBy(newValue) && !trigger.IsActive && !trigger.TriggerOnChange || (trigger.TriggerOnChange && !Mathf.Approximately(newValue, oldValue)))
            {
                if (trigger.StartEvent != null)
                {
                    PublishEvent(trigger.StartEvent, sourceData);
                }
                trigger.IsActive = !trigger.TriggerOnChange;
            }

            if (trigger.IsActive && !trigger.SatisifedBy(newValue) && !trigger.TriggerOnChange)
            {
                if (trigger.EndEvent != null)
                {
                    PublishEvent(trigger.EndEvent, sourceData);
                }
                trigger.IsActive = false;
            }
        }
    }

    /// <summary>
    /// Target is the near edge for the current direction. Example: range 80–100, value 50, velocity
    /// 10 gives (80 − 50) / 10 = 3; with velocity −10 the target is 100 and the signs differ, so
    /// float.MaxValue.
    /// </summary>
    public float GetTimeToRange(float maxValue, float minValue)
    {
        var target = _rollingVelocityAverage > 0 ? minValue : maxValue;
        // Strictly inside the range the distance is 0, which Mathf.Sign treats as positive:
        // positive velocity then returns 0, negative returns float.MaxValue.
        var remainingLife = minValue < _value && maxValue > _value ? 0f : target - _value;
        if (Mathf.Approximately(_rollingVelocityAverage, 0f))
        {
            return float.MaxValue;
        }
        if (!Mathf.Approximately(Mathf.Sign(_rollingVelocityAverage), Mathf.Sign(remainingLife)))
        {
            return float.MaxValue;
        }
        return remainingLife / _rollingVelocityAverage;
    }

    public float GetMaxDanger()
    {
        return _dangerMax;
    }

    public float GetMinDanger()
    {
        return _dangerMin;
    }

    /// <summary>
    /// While satisfied, a derivative publishes its updated event on every call; on leaving, it
    /// publishes once with the second argument true and becomes inactive.
    /// </summary>
    protected void ApplyFluidDerivatives(float newValue)
    {
        for (var index = 0; index < _fluidDerivativeTriggers.Count; index++)
        {
            var fluidDerivativeTriggerDefinition = _fluidDerivativeTriggers[index];
            if (fluidDerivativeTriggerDefinition.SatisifedBy(newValue))
            {
                PublishEvent(fluidDerivativeTriggerDefinition.GetUpdatedEvent(newValue, false));
                fluidDerivativeTriggerDefinition.IsActive = true;
            }

            if (fluidDerivativeTriggerDefinition.IsActive && !fluidDerivativeTriggerDefinition.SatisifedBy(newValue))
            {
                PublishEvent(fluidDerivativeTriggerDefinition.GetUpdatedEvent(newValue, true));
                fluidDerivativeTriggerDefinition.IsActive = false;
            }
        }
    }

    /// <summary>
    /// Does nothing without subscribers. A null source is replaced by the shared local source, and
    /// the given source is stamped with this stat's type.
    /// </summary>
    protected void PublishEvent(EntityEventGroup group, EntityEffectSourceData sourceData = null)
    {
        if (OnEventPublished != null)
        {
            for (var index = 0; index < group.Events.Count; index++)
            {
                var eventData = group.Events[index];
                sourceData = sourceData ?? _localEventSourceData;
                sourceData.LastEffectSource = _type;
                // Nested groups are expanded one level: each inner event is published with the
                // same source.
                if (eventData.EventType == EEntityEventType.EventGroup)
                {
                    var data = ((List<EntityEventData>)eventData.Data);
                    for (int i = 0; i < data.Count; i++)
                    {
                        OnEventPublished(data[i], sourceData);
                    }
                    continue;
                }
                OnEventPublished(eventData, sourceData);
            }
        }
    }

    /// <summary>
    /// Replaces any rate already stored under the same key; the velocity is recomputed on next use.
    /// </summary>
    public void AddContinuousEffect(object sourceKey, float amountPerSecond)
    {
        Invalidate();
        _continuousEffects[sourceKey] = amountPerSecond;
    }

    public bool RemoveContinuousEffect(object sourceKey)
    {
        Invalidate();
        return _continuousEffects.Remove(sourceKey);
    }

    /// <summary>
    /// Stored per key, replacing any earlier multiplier from that source; applied by
    /// ApplyImpactMultipliers.
    /// </summary>
    public void AddImpactMultiplier(object sourceKey, float multiplier, bool compounding, bool applyNegative = true,
        bool applyPosite = true, float minValue = float.MinValue, float maxValue = float.MaxValue)
    {
        Invalidate();
        _impactMultipliers[sourceKey] = new FluidEffectImpactMultiplier()
        {
            ApplyNegative = applyNegative,
            ApplyPositive = applyPosite,
            Compounding = compounding,
            Value = multiplier,
            MinValue = minValue,
            MaxValue = maxValue
        };
    }

    public bool RemoveImpactMultiplier(object sourceKey)
    {
        Invalidate();
        return _impactMultipliers.Remove(sourceKey);
    }

    public void AddImpactOffset(object sourceKey, float offsetPerSecond)
    {
        Invalidate();
        _impactOffsets[sourceKey] = offsetPerSecond;
    }

    /// <summary>
    /// Uses this as the key, so it sits beside offsets from other sources.
    /// </summary>
    public StandardEntityFluidEffect SetImpactDefaultOffset(float amount)
    {
        AddImpactOffset(this, amount);
        return this;
    }

    public bool RemoveImpactOffset(object sourceKey)
    {
        Invalidate();
        return _impactOffsets.Remove(sourceKey);
    }

    public bool RemoveEqualibrium(object sourceKey)
    {
        Invalidate();
        return _equalibriumEffects.Remove(sourceKey);
    }

    public virtual float GetValue()
    {
        return _velocityStat ? GetVelocity() : _value;
    }

    public void PushValue()
    {
        _valueStack.Push(_value);
    }

    /// <summary>
    /// Empty stack is a no-op; the restored value goes through SetValue, so it is clamped and fires
    /// instant triggers.
    /// </summary>
    public void PopValue()
    {
        if (_valueStack.Count > 0)
        {
            SetValue(_valueStack.Pop());
        }
    }

    public StandardEntityFluidEffect DisplayInCharacterWindow()
    {
        _displayInCharacterWindow = true;
        return this;
    }

    /// <summary>
    /// Clamps into [_minValue, _maxValue]; only a change above 0.00001 flags an owner update.
    /// Instant triggers run before _value changes, so they see new and old values.
    /// </summary>
    public void SetValue(float absoluteValue, EntityEffectSourceData sourceData = null)
    {
        var newValue = Mathf.Clamp(absoluteValue, _minValue, _maxValue);
        if (Math.Abs(_value - newValue) > 0.00001f)
        {
            _needsOwnerUpdate = true;
        }
        TriggerEventsInstant(newValue, _value, sourceData);
        _value = newValue;
    }

    public StandardEntityFluidEffect AddDefaultEqualibrium(float target, float rate)
    {
        AddEqualibrium(this, target, rate);
        return this;
    }

    /// <summary>
    /// Clearing the dirty flag keeps this value until the next Invalidate.
    /// </summary>
    public void SetVelocity(float absoluteValue)
    {
        _velocityCache = absoluteValue;
        _dirtyVelocity = false;
    }

    /// <summary>
    /// Does not mark the velocity dirty, because equilibria are read directly in Think rather than
    /// cached.
    /// </summary>
    public void AddEqualibrium(object sourceKey, float targetValue, float halfRate)
    {
        _equalibriumEffects[sourceKey] = new KeyValuePair<float, float>(targetValue, halfRate);
    }

    /// <summary>
    /// Multipliers apply before offsets. Returns the change actually applied after clamping, e.g.
    /// value 95, max 100, add 10 returns 5.
    /// </summary>
    public float AddValue(float relativeValue, EntityEffectSourceData sourceData, bool applyImpactMultipliers = false, bool applyImpactOffsets = false)
    {
        if (applyImpactMultipliers)
        {
            ApplyImpactMultipliers(ref relativeValue);
        }
        if (applyImpactOffsets)
        {
            ApplyImpactOffsets(ref relativeValue);
        }
        var lastValue = _value;
        SetValue(_value + relativeValue, sourceData);
        // Compares the requested amount, not the clamped result; a zero amount changes neither
        // record.
        if (relativeValue > 0)
        {
            if (relativeValue > _lastPositiveValueSourceDataImpact)
            {
                _lastPositiveValueSourceData = sourceData;
                _lastPositiveValueSourceDataImpact = relativeValue;
            }
        }
        else
        {
            if (relativeValue < _lastNegativeValueSourceDataImpact)
            {
                _lastNegativeValueSourceData = sourceData;
                _lastNegativeValueSourceDataImpact = relativeValue;
            }
        }
        
        // On clients, changes not tagged StatRelated are counted so Think's observed velocity
        // ignores them.
        if (sourceData != EntityEffectSourceData.StatRelated && !Network.isServer)
        {
            _directValueChange += _value - lastValue;
        }
        return _value - lastValue;
    }

    /// <summary>
    /// Sums all continuous rates, applies multipliers, then clamps to the velocity limits. For a
    /// velocity stat the velocity is the value, so instant triggers fire on it.
    /// </summary>
    protected void CalcVelocity()
    {
        if (!_dirtyVelocity) return;
        var oldVelocity = _velocityCache;
        _velocityCache = 0f;
        foreach (var effect in _continuousEffects)
        {
            _velocityCache += effect.Value;
        }
        ApplyImpactMultipliers(ref _velocityCache);
        _velocityCache = Mathf.Clamp(_velocityCache, _minVelocity, _maxVelocity);
        if (_velocityStat)
        {
            TriggerEventsInstant(_velocityCache, oldVelocity);
        }
    }

    /// <summary>
    /// Non-compounding multipliers are summed against the original amount, then compounding ones
    /// apply in turn. Example: 10 with 0.5 and 0.2 gives 17, then compounding 0.1 gives 18.7. Each
    /// multiplier is skipped for the excluded sign or when the current value lies outside its
    /// range.
    /// </summary>
    protected void ApplyImpactMultipliers(ref float value)
    {
        var total = 0f;
        foreach (var multiplier in _impactMultipliers)
        {
            var impactMultiplier = multiplier.Value;
            if (!impactMultiplier.ApplyNegative && value < 0f || !impactMultiplier.ApplyPositive && value > 0f ||
                impactMultiplier.MinValue > _value || impactMultiplier.MaxValue < _value)
                continue;
            if (!impactMultiplier.Compounding)
            {
                total += (value * impactMultiplier.Value);
            }
        }
        value += total;
        foreach (var multiplier in _impactMultipliers)
        {
            var impactMultiplier = multiplier.Value;
            if (!impactMultiplier.ApplyNegative && value < 0f || !impactMultiplier.ApplyPositive && value > 0f ||
                impactMultiplier.MinValue > _value || impactMultiplier.MaxValue < _value)
                continue;
            if (impactMultiplier.Compounding)
            {
                value = value + (value * impactMultiplier.Value);
            }
        }
    }

    /// <summary>
    /// Only offsets opposing the sign act, moving toward zero without crossing it: 5 with −8 gives
    /// 0, −5 with 2 gives −3.
    /// </summary>
    protected void ApplyImpactOffsets(ref float value)
    {
        foreach (var impactOffset in _impactOffsets)
        {
            var offset = impactOffset.Value;
            if (value > 0f && offset < 0)
            {
                value = Math.Max(value + offset, 0f);
            }
            else if (value < 0f && offset > 0)
            {
                value = Math.Min(value + offset, 0f);
            }
        }
    }

    public float GetVelocity()
    {
        if (_dirtyVelocity)
        {
            CalcVelocity();
        }
        return _velocityCache;
    }

    /// <summary>
    /// Writes value then velocity; ReadFromOwnerStream must read in the same order.
    /// </summary>
    public void WriteToOwnerStream(BitStream stream)
    {
        stream.WriteSingle(GetValue());
        stream.WriteSingle(GetVelocity());
        _needsOwnerUpdate = false;
    }

    /// <summary>
    /// Writes the fields directly, bypassing clamping and triggers. The server keeps its default
    /// velocity instead of the received one.
    /// </summary>
    public void ReadFromOwnerStream(BitStream stream)
    {
        _value = stream.ReadSingle();
        _velocityCache = stream.ReadSingle();
        _dirtyVelocity = false;
        if (Network.isServer)
        {
            _velocityCache = GetDefaultVelocity();
        }
    }

    public bool NeedsOwnerUpdate()
    {
        return _needsOwnerUpdate;
    }

    public StandardEntityFluidEffect MaxValue(float maxValue)
    {
        _maxValue = maxValue;
        return this;
    }

    public StandardEntityFluidEffect MinValue(float minValue)
    {
        _minValue = minValue;
        return this;
    }

    public StandardEntityFluidEffect MaxVelocity(float maxVelocity)
    {
        _maxVelocity = maxVelocity;
        return this;
    }

    public StandardEntityFluidEffect MinVelocity(float minVelocity)
    {
        _minVelocity = minVelocity;
        return this;
    }

    /// <summary>
    /// High-priority and on-change triggers go to the instant list; others get their own
    /// single-trigger group run by Think.
    /// </summary>
    public StandardEntityFluidEffect AddEventTrigger(FluidEventTriggerDefinition def)
    {
        if (def.HighPriority || def.TriggerOnChange)
        {
            _changeTriggers.Add(def);
        }
        else
        {
            _triggerGroups.Add(new EventTriggerGroup().Add(def));
        }
        return this;
    }

    public StandardEntityFluidEffect AddEventTrigger(EventTriggerGroup def)
    {
        _triggerGroups.Add(def);
        return this;
    }

    public StandardEntityFluidEffect AddFluidDerivative(FluidDerivativeTriggerDefinition def)
    {
        _fluidDerivativeTriggers.Add(def);
        return this;
    }

    public StandardEntityFluidEffect SetFriendlyName(string name)
    {
        FriendlyName = name;
        return this;
    }

    public StandardEntityFluidEffect VisibleRange(float min, float max)
    {
        _visibleMax = max;
        _visibleMin = min;
        return this;
    }

    public StandardEntityFluidEffect DangerRange(float min, float max)
    {
        _dangerMax = max;
        _dangerMin = min;
        return this;
    }

    protected void Invalidate()
    {
        _dirtyVelocity = true;
        _needsOwnerUpdate = true;
    }

    public float GetDefaultVelocity()
    {
        return _defaultVelocity;
    }

    public EEntityFluidEffectType GetEffectType()
    {
        return _type;
    }

    /// <summary>
    /// A velocity stat reports the velocity limit, since its value range is pinned to 0.
    /// </summary>
    public float GetMaxValue()
    {
        return _velocityStat ? _maxVelocity : _maxValue;
    }

    public string GetDisplayName()
    {
        return _type.ToString();
    }

    public bool IsInVisibleRange()
    {
        var val = GetValue();
        return val >= _visibleMin && val <= _visibleMax;
    }

    /// <summary>
    /// Pins the value range to 0, so SetValue always clamps to 0, while Think writes the velocity
    /// into _value directly.
    /// </summary>
    public StandardEntityFluidEffect VelocityStat()
    {
        _maxValue = 0;
        _minValue = 0;
        _velocityStat = true;
        return this;
    }

    public float GetMinValue()
    {
        return _minValue;
    }

    public string GetIcon()
    {
        return Icon;
    }

    public float GetRealVelocity()
    {
        return _rollingVelocityAverage;
    }

    public void SetType(EEntityFluidEffectType type)
    {
        _type = type;
    }

    /// <summary>
    /// Set to true by the constructor.
    /// </summary>
    public bool ResetOnRespawn { get; private set; }

    public StandardEntityFluidEffect SetResetOnSpawn(bool resetOnSpawn)
    {
        ResetOnRespawn = resetOnSpawn;
        return this;
    }

    public Color GetColor()
    {
        return _color;
    }

    public StandardEntityFluidEffect SetIcon(string icon)
    {
        Icon = icon;
        return this;
    }

    public StandardEntityFluidEffect SetColor(Color color)
    {
        _color = color;
        return this;
    }

    public string GetFormattedInfoString()
    {
        var sb = new StringBuilder();
        var val = GetValue();
        sb.Append(val);    
        return sb.ToString();
    }

    public bool GetDisplayInCharacterWindow()
    {
        return _displayInCharacterWindow;
    }

    public bool IsVelocityStat()
    {
        return _velocityStat;
    }
}
