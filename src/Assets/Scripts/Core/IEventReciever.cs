namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for handling events of <see cref="EntityEventData"/>.
	/// </summary>
	public interface IEventReciever
	{
		/// <summary>
		/// Called when an <see cref="EntityEventData"/> is published by an <see cref="IEventPublisher"/>.
		/// </summary>
		void HandleEvent(EntityEventData data);
	}
}
