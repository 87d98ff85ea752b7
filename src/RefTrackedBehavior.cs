using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a static registry of the enabled instances of T, listed and looked up by transform
/// without searching the scene. The live count is reported to LeakTracker for the console word
/// dumpleaks. A network (re)start runs NetworkStart.
/// </summary>
public class RefTrackedBehavior<T> : HurtMonoBehavior where T : RefTrackedBehavior<T>
{
    private static readonly List<T> _all = new List<T>();
    private static readonly Dictionary<Transform, T> _byTransform = new Dictionary<Transform, T>();

    private Transform _trackedTransform;

    static RefTrackedBehavior()
    {
        LeakTracker.RegisteredLeakers[typeof(T)] = () => _all.Count.ToString();
    }

    /// <summary>
    /// The live list itself, not a copy.
    /// </summary>
    public static List<T> GetAll()
    {
        return _all;
    }

    public static T GetByTransform(Transform transform)
    {
        T behavior;
        return transform != null && _byTransform.TryGetValue(transform, out behavior) ? behavior : null;
    }

    private void OnEnable()
    {
        _trackedTransform = transform;
        _all.Add((T)this);
        _byTransform[_trackedTransform] = (T)this;
    }

    private void OnDisable()
    {
        _all.Remove((T)this);
        T registered;
        if (_byTransform.TryGetValue(_trackedTransform, out registered) && ReferenceEquals(registered, this))
        {
            _byTransform.Remove(_trackedTransform);
        }
    }

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        NetworkStart();
    }

    protected virtual void NetworkStart()
    {
    }

    public virtual void OnNetDestroy()
    {
    }
}
