using UnityEngine;

/// <summary>
/// Client-side follower of a creature's waypoint path; Stop halts it for good (on death).
/// </summary>
public class NetMovementDeterministicWaypointClient : MonoBehaviour
{
    public void Stop()
    {
        enabled = false;
    }
}
