using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core
{
	/// <summary>
	/// Expose methods to allow the <see cref="AIEntity"/> to
	/// be aware of its environment.
	/// </summary>
	public interface IAIPerception
	{
		/// <summary>
		/// Returns the relationship between this perception module
		/// and the target.
		/// </summary>
		AIIRelationship GetRelationship(GameObject target);

		/// <summary>
		/// Returns the relationship between this perception module
		/// and the target.
		/// </summary>
		AIIRelationship GetRelationship(ITrackedObject target);

		/// <summary>
		/// Returns the relationship between this perception module
		/// and the target.
		/// </summary>
		AIIRelationship GetRelationship(int target);

		/// <summary>
		/// Called when an object is spotted and perceived
		/// at the end of a vision check.
		/// </summary>
		Action<ITrackedObject> OnEnemyPerceived { get; set; }

		/// <summary>
		/// Called when stucture Food item is spotted and perceived
		/// at the end of a vision check.
		/// </summary>
		Action<ITrackedObject> OnFoodPerceived { get; set; }

		/// <summary>
		/// Called when structure food item is spotted and perceived for the first time
		/// at the end of a vision check.
		/// </summary>
		Action<ITrackedObject> OnFoodPerceivedFirstTime { get; set; }

		/// <summary>
		/// Called when a enemy is spotted and perceived for the first time
		/// at the end of a vision check.
		/// </summary>
		Action<ITrackedObject> OnEnemyPerceivedFirstTime { get; set; }

		/// <summary>
		/// Returns a sorted list whose keys are the distance ordered
		/// from nearest to farthest. Any relationship that has a range
		/// worse than the set range param are NOT included in the return.
		/// </summary>
		/// <param name="objectClass">Tag to express belonging to a group of objects</param>
		/// <param name="range">The max range to accept</param>
		SortedList<float, AIIRelationshipSingular> GetNearestRelationships(ERelationshipTag objectClass, float range);

		/// <summary>
		/// Checks whether the given position is within
		/// hearing distance of the sound volume.
		/// </summary>
		/// <param name="position">The position to check</param>
		/// <param name="volume">The volume (range) of the sound</param>
		/// <param name="rangeCoeficient">The range coeficient</param>
		bool CanPerceiveEvent(Vector3 position, float volume, float rangeCoeficient);

		/// <summary>
		/// Returns all relationships.
		/// </summary>
		List<AIIRelationship> GetAllRelationships();

		/// <summary>
		/// Forces a percieve update on a target, this is used when an entity is affected by an entity
		/// and we don't want the entity in question to wait until vision tick before reacting to the aggressor
		/// </summary>
		/// <param name="gameObject">The entity to percieve</param>
		AIIRelationship ForcePercieve(GameObject gameObject);

		/// <summary>
		/// Gets the current visible instance IDs buffer.
		/// </summary>
		List<int> GetCurrentPerceptionBuffer();

		/// <summary>
		/// Gets the relationship for the specified place.
		/// </summary>
		AIRelationshipPlace GetRelationship(GridPos gridPos);

		/// <summary>
		/// Forces a perceive update on a target, this is used when an entity is affected by another entity
		/// and we don't want the entity in question to wait until a vision tick before reacting to the agressor
		/// </summary>
		/// <param name="target">The entity to perceive</param>
		AIIRelationship ForcePercieve(ITrackedObject target);

		/// <summary>
		/// Reset the perception (new position, fovs, etc.)
		/// </summary>
		void Reset();
	}
}
