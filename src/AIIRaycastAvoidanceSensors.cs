using System.Linq;
using UnityEngine;

/// <summary>
/// None is 0, so a default value selects no sensor rather than the forward one.
/// </summary>
public enum EAvoidSensorType
{
	None,
	SensorForward,
	SensorLeft,
	SensorRight,
	SensorUp,
	SensorDown,
	SensorBack,
}

/// <summary>
/// An interface for a class that can tell a creature what its distance to a collider is at a certain raycast from the creature.
/// </summary>
public interface AIIRaycastAvoidanceSensors
{
	/// <summary>
	/// Returns the distance at the specified raycast-vector.
	/// </summary>
	float DistanceAt(Vector3 dir, bool localRotation);

	/// <summary>
	/// Returns the world position when the raycast is racast to its maximum distance.
	/// </summary>
	Vector3 AbsolutePositionAt(Vector3 dir, bool localRotation);

	/// <summary>
	/// Gets the limit of the distance, meaning the maximum the creature can detect a collider.
	/// </summary>
	float DistanceLimit
	{
		get;
	}

	/// <summary>
	/// RaycastHit is a struct, so this never returns null; a default hit has a null collider.
	/// </summary>
	RaycastHit HitAt( Vector3 dir, bool localRotation );
}
