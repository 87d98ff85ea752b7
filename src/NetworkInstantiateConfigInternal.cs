/// <summary>
/// A registered network prefab: its pool per role and its wire identifier.
/// </summary>
public class NetworkInstantiateConfigInternal
{
    public PooledNetworkObjectConfig Server;
    public PooledNetworkObjectConfig Owner;
    public PooledNetworkObjectConfig Proxy;
    public bool AddToDefaultGroup;
    public bool RequiresInstantSpawn;
    public ushort Identifier;
}
