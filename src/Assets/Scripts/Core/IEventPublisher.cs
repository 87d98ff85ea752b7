namespace Assets.Scripts.Core
{
	/// <summary>
	/// Implemented on classes that publish events of
	/// <see cref="EntityEventData"/>.
	/// </summary>
	public interface IEventPublisher
	{
		/// <summary>
		/// The sourceData of EventPublished defaults to null, so subscribers must handle a missing
		/// source.
		/// </summary>
		event EventPublished OnEventPublished;
	}
}
