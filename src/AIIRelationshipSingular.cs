using UnityEngine;

/// <summary>
/// Redeclares LastKnownPosition with new; code holding only an AIIRelationship reference reaches
/// the base declaration instead.
/// </summary>
public interface AIIRelationshipSingular : AIIRelationship
{
	/// <summary>
	/// Was the entity perceived this tick, either by sight or hearing
	/// </summary>
	bool PerceivedThisTick{ get; }

	/// <summary>
	/// Determines whether this instance is valid.
	/// </summary>
	/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
	bool IsValid();

	/// <summary>
	/// Gets the source of the relationship.
	/// </summary>
	/// <value>The source.</value>
	ITrackedObject Source{ get; }

	/// <summary>
	/// Gets the last known position.
	/// </summary>
	/// <value>The last known position.</value>
	new Vector3 LastKnownPosition
	{
		get;
	}
}
