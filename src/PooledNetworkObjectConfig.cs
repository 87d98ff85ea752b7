using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One prefab view and its pool of idle instances.
/// </summary>
public class PooledNetworkObjectConfig
{
    public uLink.NetworkView Prefab;
    public bool IsPooled { get; set; }
    public int InitialPool { get; set; }
    public Stack<uLink.NetworkView> Pool = new Stack<uLink.NetworkView>();
    public Transform GroupContainer { get; set; }
}
