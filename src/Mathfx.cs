using UnityEngine;

/// <summary>
/// Small maths helpers beside Mathf.
/// </summary>
public static class Mathfx
{
    /// <summary>
    /// Removes the part of velocity that goes into the plane (Quake's velocity clip); overbounce
    /// above 1 pushes slightly away from the plane, so a mover does not stick to it.
    /// </summary>
    public static Vector3 QuakeClip(Vector3 velocity, Vector3 planeNormal, float overbounce)
    {
        return velocity - planeNormal * (Vector3.Dot(velocity, planeNormal) * overbounce);
    }

    /// <summary>
    /// The angle wrapped into [0, 360).
    /// </summary>
    public static float Clamp360(float angle)
    {
        angle %= 360f;
        return angle < 0f ? angle + 360f : angle;
    }

    public static bool Approx(float value, float about, float range)
    {
        return Mathf.Abs(value - about) < range;
    }

    public static bool Approx(Vector3 value, Vector3 about, float range)
    {
        return (value - about).sqrMagnitude < range * range;
    }

    /// <summary>
    /// True when value lies in [min, max], both ends included.
    /// </summary>
    public static bool Between(this float value, float min, float max)
    {
        return value >= min && value <= max;
    }

    /// <summary>
    /// Maps 0..1 onto 0..1, rising fast at first and flattening towards 1 (a quarter sine).
    /// </summary>
    public static float EaseOutCurve(float t)
    {
        return Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI * 0.5f);
    }

    /// <summary>
    /// How far the target moves while a shot at the given speed flies to it, so that target plus
    /// this offset is where to aim. Each iteration re-measures the flight to the last predicted
    /// position; gravity drop is not considered.
    /// </summary>
    public static Vector3 CalculateInterceptCourse(Vector3 targetPos, Vector3 targetVel, Vector3 shooterPos, float speed, int iterations)
    {
        Vector3 offset = Vector3.zero;
        for (int i = 0; i < iterations; i++)
        {
            float flightTime = Vector3.Distance(shooterPos, targetPos + offset) / speed;
            offset = targetVel * flightTime;
        }
        return offset;
    }
}
