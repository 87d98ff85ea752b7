/*
 * Each Update advances position and velocity together by one fourth-order Runge-Kutta step,
 * sampling the spring's acceleration at four points and blending them 1-2-2-1.
 */
using UnityEngine;

/// <summary>
/// A damped spring that moves CurrentValue towards TargetValue, integrated with fourth-order
/// Runge-Kutta.
/// </summary>
public class SpringVector3
{
    public float Mass = 1f;
    public float Damping = 1f;
    public float Stiffness = 1f;

    public Vector3 CurrentValue;
    public Vector3 TargetValue;
    public Vector3 Velocity;

    /// <summary>
    /// Starts at rest on its target.
    /// </summary>
    public SpringVector3(Vector3 value)
    {
        CurrentValue = value;
        TargetValue = value;
    }

    public void Update(float dt)
    {
        Vector3 a1 = Acceleration(CurrentValue, Velocity);
        Vector3 v2 = Velocity + a1 * (dt * 0.5f);
        Vector3 a2 = Acceleration(CurrentValue + Velocity * (dt * 0.5f), v2);
        Vector3 v3 = Velocity + a2 * (dt * 0.5f);
        Vector3 a3 = Acceleration(CurrentValue + v2 * (dt * 0.5f), v3);
        Vector3 v4 = Velocity + a3 * dt;
        Vector3 a4 = Acceleration(CurrentValue + v3 * dt, v4);

        CurrentValue += (Velocity + 2f * v2 + 2f * v3 + v4) * (dt / 6f);
        Velocity += (a1 + 2f * a2 + 2f * a3 + a4) * (dt / 6f);
    }

    private Vector3 Acceleration(Vector3 position, Vector3 velocity)
    {
        // Spring pull minus damping, divided by mass: with Stiffness 1, Mass 1, the target 2 away
        // and no velocity, the acceleration is 2 towards the target.
        return (Stiffness * (TargetValue - position) - Damping * velocity) / Mass;
    }
}
