namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for an eat event.
	/// </summary>
	internal interface IIntentionEat : IAIIntention
	{
		/// <summary>
		/// The interface is internal, so only this assembly can implement or call it.
		/// </summary>
		void SetData(ITrackedObject foodItemToEat);
	}
}
