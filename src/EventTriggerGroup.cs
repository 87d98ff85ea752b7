using System.Collections.Generic;

/// <summary>
/// A set of triggers for one stat, built by chaining the methods that return this.
/// </summary>
public class EventTriggerGroup
{
    public readonly List<FluidEventTriggerDefinition> Triggers;
    public FluidEventTriggerDefinition CurrentlyActive;

    /// <summary>
    /// If a trigger is acting on a on change property, client and server side must be able to trigger it.
    /// </summary>
    public bool RunClientSide;

    public EventTriggerGroup()
    {
        Triggers = new List<FluidEventTriggerDefinition>();
    }

    public EventTriggerGroup Add(FluidEventTriggerDefinition trigger)
    {
        Triggers.Add(trigger);
        return this;
    }

    public EventTriggerGroup SetRunClientSide()
    {
        RunClientSide = true;
        return this;
    }
}
