using UnityEngine;

/// <summary>
/// On a network prefab: how NetworkObjectPool pools it and which objects the owning client and the
/// other clients get instead of the server prefab.
/// </summary>
public class NetworkInstantiateConfig : MonoBehaviour
{
    public bool PoolServer;
    public bool PoolProxy;
    public int InitialPoolServer;
    public int InitialPoolClient;
    public bool AddToDefaultGroup;
    public bool RequiresInstantSpawn;
    public GameObject OwnerObject;
    public GameObject ProxyObject;
}
