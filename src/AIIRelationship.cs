using UnityEngine;

/// <summary>
/// An interface for a relationship that can improve or worsen over time depending on some conditions, typically to do with seeing or seeing and hearing a target or herd.
/// </summary>
public interface AIIRelationship
{
	// Properties

	/// <summary>
	/// Gets the type of the relationship.
	/// </summary>
	ERelationshipTag RelationshipType{ get; }

	/// <summary>
	/// AIIRelationshipSingular redeclares LastKnownPosition with new, so a call through that
	/// interface may resolve to a different implementation than through this one.
	/// </summary>
	Vector3 LastKnownPosition{ get; }
	float CurrentSentiment{ get; }

	// Methods

	/// <summary>
	/// Method to be called after sentiment has been contributed to this relation by an offending/benefiting entity
	/// </summary>
	/// <param name="delta">Delta.</param>
	void Tick( float delta, bool isPerceived, float sentimentDelta );

	/// <summary>
	/// Hears about.
	/// </summary>
	/// <param name="delta">Delta.</param>
	void HearAbout( float delta );
}
