using UnityEngine;

/// <summary>
/// Marks a collider (layer 21) as ground the spawners may place objects on.
/// </summary>
public class GroundMarker : MonoBehaviour
{
}
