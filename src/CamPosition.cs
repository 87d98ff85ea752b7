using UnityEngine;

/// <summary>
/// Marks the third-person camera point of a player; only its transform is read.
/// </summary>
public class CamPosition : MonoBehaviour
{
}
