namespace Assets.Scripts.Core
{
	/// <summary>
	/// <see cref="EntityEventData">Event data</see> published from
	/// an <see cref="EntityEffect"/>.
	/// </summary>
	/// <param name="eventData">Data of the publised event</param>
	/// <param name="sourceData">Data of the source that published the event</param>
	public delegate void EventPublished(EntityEventData eventData, EntityEffectSourceData sourceData = null);
}
