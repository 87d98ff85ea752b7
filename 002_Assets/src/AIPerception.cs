using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a creature has noticed, as the uids of the tracked objects. ForcePercieve makes it notice an
/// attacker or shooter at once instead of waiting for its vision tick.
/// </summary>
public class AIPerception : MonoBehaviour
{
    private readonly List<int> _perceptionBuffer = new List<int>();

    public void ForcePercieve(GameObject source)
    {
        var tracked = source == null ? null : source.GetComponentByInterface<ITrackedObject>();
        if (tracked != null && !_perceptionBuffer.Contains(tracked.GetUID()))
        {
            _perceptionBuffer.Add(tracked.GetUID());
        }
    }

    public List<int> GetCurrentPerceptionBuffer()
    {
        return _perceptionBuffer;
    }
}
