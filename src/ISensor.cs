/*
 * Perception contract: rotatable, resettable, with a range and a perceive check.
 */
using UnityEngine;

public interface ISensor
{
    void SetRotation(Quaternion rotation);
    bool CanPerceive(Vector3 position, float magnitude);
    void Reset();
    float Range { get; }
}
