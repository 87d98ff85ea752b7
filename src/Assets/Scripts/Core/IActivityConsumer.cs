namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods for an <see cref="IActivityConsumer"/> who
	/// is to be used with <see cref="PlayerActivityCell"/>.
	/// </summary>
	public interface IActivityConsumer
	{
		/// <summary>
		/// Called when a <see cref="PlayerActivityCell"/> becomes active.
		/// </summary>
		void Activate();

		/// <summary>
		/// Returns true when all <see cref="PlayerActivityCell"/>
		/// objects that hold a reference to this <see cref="IActivityConsumer"/>
		/// have become inactive.
		/// </summary>
		/// <returns>True if done; false otherwise</returns>
		bool IsDone();

		/// <summary>
		/// Called when a <see cref="PlayerActivityCell"/> becomes active
		/// but the state of this implementation of <see cref="IActivityConsumer"/>
		/// remains unchanged since all previous cells that reference it are still
		/// in an active state.
		/// </summary>
		void OnCellActivated(PlayerActivityCell cell);

		/// <summary>
		/// Called when a <see cref="PlayerActivityCell"/> expires but the state
		/// of this implementation of <see cref="IActivityConsumer"/>
		/// remains unchanged.
		/// </summary>
		void OnCellExpired(PlayerActivityCell cell);
	}
}
