using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the registered ISlowUpdatables round-robin, each at most GetThinksPerSecond times a second.
/// SlowUpdate returns the cost of the work it did; once a frame's costs reach the frame budget
/// (ServerConfig.FrameBudget, console word loadbalancerframebudget) the rest wait for the next
/// frame, which continues where this one stopped.
/// </summary>
public class LoadBalancer : LoadBalancerBase<LoadBalancer>
{
    private const int DefaultFrameBudget = 100;

    protected override float GetFrameBudget()
    {
        return Singleton<GameManager>.HasInstance() ? Singleton<GameManager>.Instance.ServerConfig.FrameBudget : DefaultFrameBudget;
    }
}

/// <summary>
/// The round-robin of LoadBalancer and LoadBalancerGuaranteed, each its own singleton.
/// </summary>
public abstract class LoadBalancerBase<T> : Singleton<T> where T : LoadBalancerBase<T>
{
    // Absorbs float rounding, so a period that is a whole number of frames is not a frame late.
    private const float TimeTolerance = 0.001f;

    private readonly List<ISlowUpdatable> _items = new List<ISlowUpdatable>();
    private readonly Dictionary<ISlowUpdatable, float> _lastUpdate = new Dictionary<ISlowUpdatable, float>();
    private int _cursor;

    protected abstract float GetFrameBudget();

    public void RegisterItem(ISlowUpdatable item)
    {
        if (!_lastUpdate.ContainsKey(item))
        {
            _items.Add(item);
            _lastUpdate[item] = Time.time;
        }
    }

    public void DeRegisterItem(ISlowUpdatable item)
    {
        if (_lastUpdate.Remove(item))
        {
            int index = _items.IndexOf(item);
            _items.RemoveAt(index);
            if (index < _cursor)
            {
                _cursor--;
            }
        }
    }

    private void Update()
    {
        float budget = GetFrameBudget();
        float spent = 0f;
        for (int visited = _items.Count; visited > 0 && spent < budget && _items.Count > 0; visited--)
        {
            if (_cursor >= _items.Count)
            {
                _cursor = 0;
            }
            ISlowUpdatable item = _items[_cursor++];
            if (item.GetBehavior() == null)
            {
                // Destroyed without deregistering.
                DeRegisterItem(item);
                continue;
            }
            float elapsed = Time.time - _lastUpdate[item];
            if (elapsed + TimeTolerance >= 1f / item.GetThinksPerSecond())
            {
                _lastUpdate[item] = Time.time;
                spent += item.SlowUpdate(elapsed);
            }
        }
    }
}
