/*
 * Exposes an object's velocity and accepts forces as vectors.
 */
using UnityEngine;

public interface IVelocityProvider
{
    Vector3 GetVelocity();
    void ApplyForce(Vector3 force);
}
