namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for a character attack event.
	/// </summary>
	public interface IIntentionAttackCharacter : IAIIntention
	{
		/// <summary>
		/// This has the same members as IIntentionAttack, so only the interface type tells them
		/// apart.
		/// </summary>
		void SetData(ITrackedObject target);
	}
}
