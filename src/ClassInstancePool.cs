using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Reuses class instances per type. Each type's queue is created on first use, or up front via
/// EagerAllocate.
/// </summary>
public class ClassInstancePool : Singleton<ClassInstancePool>
{
    private readonly Dictionary<Type, Queue<object>> _classPool;
    private readonly Dictionary<Type, int> _totalCapacity;
    private readonly Type _poolAttribute;

    protected ClassInstancePool()
    {
        _classPool = new Dictionary<Type, Queue<object>>();
        _totalCapacity = new Dictionary<Type, int>();
        _poolAttribute = typeof(PoolAttribute);
    }

    /// <summary>
    /// Builds the pool of every loaded class that has the PoolAttribute with Lazy set to false
    /// </summary>
    public void EagerAllocate()
    {
        // Eager pools are filled with InitialPool instances at call time instead of on first
        // request.
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        for (int i = 0; i < assemblies.Length; i++)
        {
            var allTypes = assemblies[i].GetTypes();
            for (int t = 0; t < allTypes.Length; t++)
            {
                var attrib = Attribute.GetCustomAttribute(allTypes[t], this._poolAttribute);
                if (attrib == null)
                {
                    continue;
                }
                var poolInfo = (PoolAttribute)attrib;
                if (poolInfo.Lazy)
                {
                    continue;
                }
                GetTypePool(allTypes[t]);
            }
        }
    }

    /// <summary>
    /// Returns an instance of the passed type, if the pool is empty it expands the pool
    /// </summary>
    public T GetNewInstance<T>()
        where T : new()
    {
        return (T)GetNewInstance(typeof(T));
    }

    public object GetNewInstance(Type type)
    {
        Queue<object> typePool = GetTypePool(type);

        // Are all the pooled objects active right now?
        if (typePool.Count == 0)
        {
            // Expansion adds as many instances as the current capacity, e.g. 5, 10, 20, so
            // capacity doubles on each empty fetch.
            ExpandTypePool(typePool, type);
            // InitialPool must be above zero. Capacity 0 never grows, and Dequeue on the empty
            // queue throws.
            if (_totalCapacity[type] > 10000)
            {
                Debug.LogWarning("Generic " + type.Name + " pool getting very large " + _totalCapacity[type]);
            }
        }

        // Return an available instance
        return typePool.Dequeue();
    }

    private void ExpandTypePool(Queue<object> typePool, Type type)
    {
        // Capacity counts every instance ever made for the type, not just the free ones.
        var capacity = _totalCapacity[type];

        for (var i = 0; i < capacity; i++)
        {
            typePool.Enqueue(Activator.CreateInstance(type));
        }

        _totalCapacity[type] = capacity*2;
    }

    public void ReleaseInstance(object instance)
    {
        // Pools by the runtime type, so a derived instance goes to its own pool.
        GetTypePool(instance.GetType()).Enqueue(instance);
    }

    public void ReleaseInstanceExplicit<T>(T instance)
    {
        // Pools by T, so a derived instance passed as its base goes to the base pool.
        this.GetTypePool(typeof(T)).Enqueue(instance);
    }

    private Queue<object> GetTypePool(Type type)
    {
        Queue<object> typePool;
        if (!_classPool.TryGetValue(type, out typePool))
        {
            var attrib = Attribute.GetCustomAttribute(type, this._poolAttribute) as PoolAttribute;
            // Types without the attribute start with 5.
            var initialPool = 5;
            if (attrib != null)
            {
                initialPool = attrib.InitialPool;
            }
            typePool = new Queue<object>(initialPool);
            _classPool[type] = typePool;
            _totalCapacity[type] = initialPool;
            for (int i = 0; i < initialPool; i++)
            {
                typePool.Enqueue(Activator.CreateInstance(type));
            }
        }
        return typePool;
    }

    /// <summary>
    /// Writes the contents of _classPool to the passed in StringBuilder instance, listing the pool size of each type
    /// </summary>
    /// <param name="sb">StringBuilder instance to write the output of the command to</param>
    public void DumpPoolCounts(StringBuilder sb)
    {
        // Reports total capacity per type, not how many are free.
        foreach (KeyValuePair<Type, int> keyValuePair in _totalCapacity)
        {
            sb.AppendLine("\t" + keyValuePair.Key + " : " + keyValuePair.Value);
        }
    }

    /// <summary>
    /// Returns an array of the pool names
    /// </summary>
    public string[] DumpPoolNames()
    {
        var toRet = new List<string>();

        foreach (KeyValuePair<Type, int> keyValuePair in _totalCapacity)
        {
            toRet.Add(keyValuePair.Key.ToString());
        }

        return toRet.ToArray();
    }

    /// <summary>
    /// Returns a list of the pool counts
    /// </summary>
    public string[] DumpPoolCountsRaw()
    {
        var toRet = new List<string>();

        foreach (KeyValuePair<Type, int> keyValuePair in _totalCapacity)
        {
            
            toRet.Add(keyValuePair.Value.ToString());
        }

        return toRet.ToArray();
    }

    /// <summary>
    /// Empties the pool for the passed in Type
    /// </summary>
    /// <typeparam name="T">Type to empty</typeparam>
    public void ReleaseAllOfType<T>()
    {
        // Only the free queue is cleared. Capacity keeps its count, so the next expansion uses the
        // old size.
        this.GetTypePool(typeof(T)).Clear();
    }
}
