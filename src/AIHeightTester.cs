using UnityEngine;

/// <summary>
/// An interface for a class that can tell a creature what its relative height level is at a horizontal position.
/// </summary>
public interface AIHeightTester
{
	// Methods

	/// <summary>
	/// Returns the relative height level for a horizontal position specified by Vector2.
	/// </summary>
	/// <param name="point">For vehicles the Vector2 is related to the vehicles local x/z position.
	/// For any other creatures the Vector2 is the x/z position.</param>
	float GetHeightAt(Vector2 point);
}
