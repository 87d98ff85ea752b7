using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods to provide methods that allow <see cref="BiomeDirector"/>
	/// to be aware of the object's state and subsequently control their liveness.
	/// </summary>
	public interface IBiomeAffectedObject
	{
		/// <summary>
		/// Callback when the object has met the requirements to die.
		/// </summary>
		BiomeEvent OnEntityDie { get; }

		/// <summary>
		/// Returns the world position of the object.
		/// </summary>
		Vector3 GetPosition();

		/// <summary>
		/// Returns the <see cref="GameObject"/> of the implementation.
		/// </summary>
		GameObject GetGameObject();

		/// <summary>
		/// Returns the <see cref="EntityStats"/> of the implementation.
		/// </summary>
		EntityStats GetEntityStats();
	}
}
