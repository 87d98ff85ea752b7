/*
 * Object tracked by a unique id, with cached and grid positions, an owner and a position-changed
 * callback.
 */
using UnityEngine;

public interface ITrackedObject
{

    int GetUID();

    Vector3 GetCachedPosition();

    GridPos GetGridPosition();

    GameObject GetGameObject();

    EntityStats GetEntityStats();

    ITrackedObject Owner { get; }

    System.Action<ITrackedObject> PositionChanged { get; set; }

    void ResetUID();
}
