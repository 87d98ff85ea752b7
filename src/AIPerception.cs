using System;
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// What a creature has noticed, as the uids of the tracked objects. ForcePercieve makes it notice an
/// attacker or shooter at once instead of waiting for its vision tick. It holds no relationships:
/// nothing builds them. A creature made again from the pool starts with nothing perceived.
/// </summary>
public class AIPerception : MonoBehaviour, IAIPerception
{
    private readonly List<int> _perceptionBuffer = new List<int>();

    public Action<ITrackedObject> OnEnemyPerceived { get; set; }

    public Action<ITrackedObject> OnFoodPerceived { get; set; }

    public Action<ITrackedObject> OnFoodPerceivedFirstTime { get; set; }

    public Action<ITrackedObject> OnEnemyPerceivedFirstTime { get; set; }

    public AIIRelationship ForcePercieve(GameObject source)
    {
        return ForcePercieve(source == null ? null : source.GetComponentByInterface<ITrackedObject>());
    }

    public AIIRelationship ForcePercieve(ITrackedObject tracked)
    {
        if (tracked != null && !_perceptionBuffer.Contains(tracked.GetUID()))
        {
            _perceptionBuffer.Add(tracked.GetUID());
        }
        return null;
    }

    public List<int> GetCurrentPerceptionBuffer()
    {
        return _perceptionBuffer;
    }

    public void Reset()
    {
        _perceptionBuffer.Clear();
    }

    public void OnNetInstantiate()
    {
        Reset();
    }

    public bool CanPerceiveEvent(Vector3 position, float volume, float rangeCoeficient)
    {
        return Vector3.Distance(transform.position, position) <= volume * rangeCoeficient;
    }

    public AIIRelationship GetRelationship(GameObject target)
    {
        return null;
    }

    public AIIRelationship GetRelationship(ITrackedObject target)
    {
        return null;
    }

    public AIIRelationship GetRelationship(int target)
    {
        return null;
    }

    public AIRelationshipPlace GetRelationship(GridPos gridPos)
    {
        return null;
    }

    public SortedList<float, AIIRelationshipSingular> GetNearestRelationships(ERelationshipTag objectClass, float range)
    {
        return new SortedList<float, AIIRelationshipSingular>();
    }

    public List<AIIRelationship> GetAllRelationships()
    {
        return new List<AIIRelationship>();
    }
}
