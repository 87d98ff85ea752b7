/// <summary>
/// An event type with an optional payload, which converts implicitly to a one-event group.
/// </summary>
public class EntityEventData {
	public EEntityEventType EventType;
	public object Data;
	
	public static implicit operator EntityEventGroup(EntityEventData d)
	{
		return new EntityEventGroup(d);
	}
}
