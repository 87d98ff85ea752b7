namespace Assets.Scripts.Core
{
	/// <summary>
	/// Exposes a method for setting the data for an attack event.
	/// </summary>
	public interface IIntentionAttack : IAIIntention
	{
		/// <summary>
		/// The signature matches IIntentionAttackCharacter.SetData, so only the interface type
		/// tells the two apart.
		/// </summary>
		void SetData(ITrackedObject target);
	}
}
