/*
 * Holds the configuration of one value-driven trigger, built with chained setters that each return
 * this. It stores optional start, repeat and end event groups, inclusive ranges on value, velocity
 * and time, and a retrigger period with timestamp fields. It also has flags for on-change,
 * velocity, time and high-priority behaviour. The class itself only stores this state and answers
 * range checks; it fires no events.
 */
using System.Collections.Generic;
using UnityEngine;

public class FluidEventTriggerDefinition
{
    public EntityEventGroup StartEvent;
    public EntityEventGroup RepeatEvent;
    public EntityEventGroup EndEvent;
    public float MaxValue = float.MaxValue;
    /// <summary>
    /// The value, velocity and time ranges default to the whole float range, so a check passes
    /// until a bound is set.
    /// </summary>
    public float MinValue = float.MinValue;

    /// <summary>
    /// Retrigger is when the current event is still active.
    /// </summary>
    public float RetriggerTime = 5f;

    public bool TriggerOnChange;
    public bool VelocityTrigger = false;
    public float MinVelocity = float.MinValue;
    public float MaxVelocity = float.MaxValue;


    public bool TimeTrigger = false;
    public float MinTime = float.MinValue;
    public float MaxTime = float.MaxValue;

    public float LastRetrigger;

    public float LastStartTrigger;

    /// <summary>
    /// Active based on most recent event info
    /// </summary>
    public bool IsActive;

    /// <summary>
    /// This will run imediately instead of waiting for the alloted time.
    /// </summary>
    public bool HighPriority;

    public bool SatisifedBy(float value)
    {
        // Both bounds are inclusive: with MinValue 10, a value of exactly 10 is satisfied.
        return value >= MinValue && value <= MaxValue;
    }

    public bool SatisifedByVelocity(float value)
    {
        // Checks only the range. It does not read VelocityTrigger, and SatisifedByTime likewise
        // ignores TimeTrigger.
        return value >= MinVelocity && value <= MaxVelocity;
    }

    public bool SatisifedByTime(float value)
    {
        return value >= MinTime && value <= MaxTime;
    }

    public FluidEventTriggerDefinition SetupStartEvent(EEntityEventType type , object data = null)
    {
        // The group is created on first use, and each call adds another event to it, so repeated
        // calls build up several start events.
        if (StartEvent == null)
        {
            StartEvent = new EntityEventGroup();
        }
        StartEvent.Events.Add(new EntityEventData() { Data = data, EventType = type});
        return this;
    }

    public FluidEventTriggerDefinition AlertLevel(string description, int level)
    {
        // Packs the level as the pair's key and the description as its value into a SetAlertLevel
        // start event.
        SetupStartEvent(EEntityEventType.SetAlertLevel, new KeyValuePair<int, string>(level, description));
        return this;
    }
    public FluidEventTriggerDefinition SetVelocityTrigger()
    {
        VelocityTrigger = true;
        return this;
    }

    public FluidEventTriggerDefinition SetTimeTrigger()
    {
        TimeTrigger = true;
        return this;
    }

    public FluidEventTriggerDefinition SetHighPriority()
    {
        HighPriority = true;
        return this;
    }

    public FluidEventTriggerDefinition SetupRepeatEvent(EEntityEventType type, object data)
    {
        if (RepeatEvent == null)
        {
            RepeatEvent = new EntityEventGroup();
        }
        RepeatEvent.Events.Add(new EntityEventData() { Data = data, EventType = type });
        return this;
    }


    public FluidEventTriggerDefinition SetRetriggerTime( float time)
    {
        RetriggerTime = time;
        return this;
    }

    public FluidEventTriggerDefinition SetTriggerOnChange()
    {
        TriggerOnChange = true;
        return this;
    }

    public FluidEventTriggerDefinition SetupEndEvent(EEntityEventType type, object data)
    {
        if (EndEvent == null)
        {
            EndEvent = new EntityEventGroup();
        }
        EndEvent.Events.Add(new EntityEventData() { Data = data, EventType = type });
        return this;
    }

    public FluidEventTriggerDefinition SetupMaxValue(float maxValue)
    {
        MaxValue = maxValue;
        return this;
    }

    public FluidEventTriggerDefinition SetupMinValue(float minValue)
    {
        MinValue = minValue;
        return this;
    }
    public FluidEventTriggerDefinition SetupMinVelocity(float minValue)
    {
        MinVelocity = minValue;
        return this;
    }

    public FluidEventTriggerDefinition SetupMaxVelocity(float maxVel)
    {
        MaxVelocity = maxVel;
        return this;
    }

    public FluidEventTriggerDefinition SetupMinTime(float minValue)
    {
        MinTime = minValue;
        return this;
    }

    public FluidEventTriggerDefinition SetupMaxTime(float maxVel)
    {
        MaxTime = maxVel;
        return this;
    }

    public FluidEventTriggerDefinition SetupMirrorEndEvent()
    {
        // StartEvent must already exist, or this throws. Only the start events present at this
        // call are mirrored: each ApplyEntityEffect gets a RemoveEntityEffect end event that
        // shares the same Data object.
        for (int i = 0; i < StartEvent.Events.Count; i++)
        {
            var data = StartEvent.Events[i];
            if (data.EventType == EEntityEventType.ApplyEntityEffect)
            {
                SetupEndEvent(EEntityEventType.RemoveEntityEffect, data.Data);
            }
        }
        return this;
    }

    public FluidEventTriggerDefinition SetupStartAsRepeatEvent()
    {
        // Makes both fields point to one group object, so any later SetupStartEvent or
        // SetupRepeatEvent adds to both. If StartEvent is still null, RepeatEvent becomes null.
        RepeatEvent = StartEvent;
        return this;
    }
}
