using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Like LoadBalancer, but without a frame budget: every registered item runs each time its
/// period (1 / GetThinksPerSecond) has passed.
/// </summary>
public class LoadBalancerGuaranteed : Singleton<LoadBalancerGuaranteed>
{
    // Absorbs float rounding, so a period that is a whole number of frames is not a frame late.
    private const float TimeTolerance = 0.001f;

    private readonly List<ISlowUpdatable> _items = new List<ISlowUpdatable>();
    private readonly Dictionary<ISlowUpdatable, float> _lastUpdate = new Dictionary<ISlowUpdatable, float>();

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
            _items.Remove(item);
        }
    }

    private void Update()
    {
        foreach (ISlowUpdatable item in _items.ToArray())
        {
            float last;
            if (!_lastUpdate.TryGetValue(item, out last))
            {
                continue;
            }
            if (item.GetBehavior() == null)
            {
                DeRegisterItem(item);
            }
            else if (Time.time - last + TimeTolerance >= 1f / item.GetThinksPerSecond())
            {
                _lastUpdate[item] = Time.time;
                item.SlowUpdate(Time.time - last);
            }
        }
    }
}
