using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of plain (not networked) objects such as ragdolls and one-shot audio sources. Prefabs is
/// indexed by EPooledObjectType. An object counts as free while inactive; when all PoolSize
/// objects of a type are in use, the one handed out longest ago is taken back.
/// </summary>
public class GameObjectPool : Singleton<GameObjectPool>
{
    public GameObject[] Prefabs;
    public int PoolSize = 10;

    private readonly Dictionary<EPooledObjectType, List<GameObject>> _pools = new Dictionary<EPooledObjectType, List<GameObject>>(new EPooledObjectTypeComparer());

    /// <summary>
    /// An inactive object of this type; the caller places and activates it.
    /// </summary>
    public GameObject GetPooledObject(EPooledObjectType type)
    {
        List<GameObject> pool;
        if (!_pools.TryGetValue(type, out pool))
        {
            pool = new List<GameObject>();
            _pools[type] = pool;
        }
        pool.RemoveAll(pooled => pooled == null);

        // The list is kept in hand-out order: the chosen object moves to the end.
        GameObject chosen = pool.Find(pooled => !pooled.activeSelf);
        if (chosen == null && pool.Count >= PoolSize)
        {
            chosen = pool[0];
        }
        if (chosen == null)
        {
            chosen = Instantiate(Prefabs[(int)type]);
        }
        pool.Remove(chosen);
        pool.Add(chosen);
        chosen.SetActive(false);
        return chosen;
    }
}
