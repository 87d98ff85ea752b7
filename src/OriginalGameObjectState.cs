/*
 * Holds a position, rotation and parent transform as one value.
 */
using UnityEngine;

public struct OriginalGameObjectState
{
    public Vector3 Position;

    public Quaternion Rotation;

    public Transform Parent;
}
