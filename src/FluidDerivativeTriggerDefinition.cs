/*
 * Turns a tracked fluid value into an EntityEffectFluid apply or remove event. The constructor
 * builds one effect, one event wrapping it and one group wrapping that event. GetUpdatedEvent
 * rewrites the amounts and event type in place and returns the same group each time. A caller must
 * finish with the returned group before calling again.
 */
using System;
using UnityEngine;

public class FluidDerivativeTriggerDefinition
{
    private readonly Func<float, float> _valueToApplyCalculator;
    private readonly EntityEffectFluid _entityEffect;
    public float EqualibriumTarget;
    private readonly bool UseEqualibriumTarget;
    public float MaxValue = float.MaxValue;
    public float MinValue = float.MinValue;
    private readonly EntityEventGroup _groupContainer;
    private readonly EntityEventData _cachedEvent;

    /// <summary>
    /// Active based on most recent event info
    /// </summary>
    public bool IsActive;

    public FluidDerivativeTriggerDefinition( EEntityFluidEffectType type, EEntityEffectFluidModifierType modifierType, Func<float,float> calculator , float equalibriumTarget = -1f, bool applyPositive = true, bool applyNegative = true, float minValue = float.MinValue, float maxValue = float.MaxValue)
    {
        // Both amounts start at 0 and are filled in by GetUpdatedEvent. The min and max given here
        // go to the effect, not to the MinValue/MaxValue fields that SatisifedBy checks.
        _entityEffect = new EntityEffectFluid(type, modifierType, 0f, 0f, false, applyPositive, applyNegative, minValue, maxValue);
        _valueToApplyCalculator = calculator;
        _cachedEvent = new EntityEventData() {EventType = EEntityEventType.ApplyEntityEffect, Data = _entityEffect };
        EqualibriumTarget = equalibriumTarget;
        // -1 is the sentinel for "no fixed target". With -1, an Equalibrium effect uses the
        // incoming value itself as its amount.
        UseEqualibriumTarget = !Mathf.Approximately(equalibriumTarget,-1f);

        _groupContainer = new EntityEventGroup(_cachedEvent);
    }

    public FluidDerivativeTriggerDefinition SetMinValue(float value)
    {
        MinValue = value;
        return this;
    }

    public FluidDerivativeTriggerDefinition SetMaxValue(float value)
    {
        MaxValue = value;
        return this;
    }

    public bool SatisifedBy(float value)
    {
        // Both bounds are exclusive, unlike FluidEventTriggerDefinition's inclusive check. With
        // the default MinValue and MaxValue, any finite value passes.
        return value > MinValue && value < MaxValue;
    }

    public EntityEventGroup GetUpdatedEvent(float value, bool remove)
    {
        // The event type is switched on the shared cached event, so an apply and a remove both go
        // out through the same object.
        _cachedEvent.EventType = remove ? EEntityEventType.RemoveEntityEffect : EEntityEventType.ApplyEntityEffect;
        if (_entityEffect.GetModifierType() == EEntityEffectFluidModifierType.Equalibrium)
        {
            // Equalibrium example: with target 20 and value 37, Amount2 becomes calculator(37) and
            // Amount becomes 20. With target -1, Amount becomes 37.
            _entityEffect.SetAmount2(_valueToApplyCalculator.Invoke(value));
            _entityEffect.SetAmount(UseEqualibriumTarget ? EqualibriumTarget : value);
        }
        else
        {
             // For every other modifier type, only the primary amount is set, and it comes from
             // the calculator.
             _entityEffect.SetAmount(_valueToApplyCalculator.Invoke(value));    
        }
        return _groupContainer;
    }
}
