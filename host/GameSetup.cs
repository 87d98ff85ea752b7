using uLink;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Builds what the game's first scene holds: the managers that the code reaches through
/// Singleton&lt;T&gt;.Instance and FindObjectOfType, and the network prefabs by name. No art.
/// The tests build their world through this same code.
/// </summary>
public static class GameSetup
{
    public static void Build()
    {
        Manager<GameManager>(1).HeadlessBuild = true;
        Manager<NetworkManager>(2);
        Manager<ConsoleManager>(3);
        Manager<ConstructionManager>(4);
        Manager<TimeManager>(5);
        Manager<AlertManager>(6);
        Manager<GlobalItemManager>(7);
        GameObject effects = Manager<EffectManager>(8).gameObject;
        effects.AddComponent<EffectManagerServer>();

        Manager<NetworkCullManager>();
        Manager<ClassInstancePool>();
        Manager<LoadBalancer>();
        Manager<LoadBalancerGuaranteed>();
        Manager<GameSerializer>();
        Manager<BanManager>();
        Manager<SteamworksManagerClient>();
        Manager<ChatManager>();
        Manager<OptionsManager>();
        Manager<EntityTracker>();
        Manager<MachineNetworkManager>();
        Manager<ServerDirector>();
        Manager<DisabledTransformStore>();
        Manager<EventSystem>();

        var pool = new GameObject("GameObjectPool");
        pool.SetActive(false);
        pool.AddComponent<GameObjectPool>().Prefabs = new GameObject[0];
        pool.SetActive(true);

        var networkPool = new GameObject("NetworkObjectPool");
        networkPool.SetActive(false);
        NetworkObjectPool prefabs = networkPool.AddComponent<NetworkObjectPool>();
        prefabs.NetworkPrefabObjects = new[] { PlayerPrefab() };
        prefabs.GlobalAttachmentList = new ConstructionAttachment[0];
        networkPool.SetActive(true);
    }

    private static T Manager<T>(int viewId = 0) where T : Component
    {
        var obj = new GameObject(typeof(T).Name);
        if (viewId != 0)
        {
            obj.AddComponent<NetworkView>()._manualViewID = viewId;
        }
        return obj.AddComponent<T>();
    }

    /// <summary>
    /// The player: the server's entity, with the owner's and the proxies' variants.
    /// </summary>
    private static NetworkView PlayerPrefab()
    {
        GameObject server = Prefab("Player");
        server.AddComponent<NetworkEntityManagerPlayerServer>();
        server.AddComponent<CharacterControllerFast>();
        server.AddComponent<CharacterMotorSimple>();
        server.AddComponent<NetMovementServerPlayerOwned>();
        server.AddComponent<PlayerServerRPCRouter>();
        server.AddComponent<NetworkCullCellTrackerPlayerOwned>();

        GameObject owner = Prefab("PlayerOwner");
        owner.AddComponent<CharacterControllerFast>();
        owner.AddComponent<CharacterMotorSimple>();
        owner.AddComponent<NetMovementClientOwner>();

        GameObject proxy = Prefab("PlayerProxy");
        proxy.AddComponent<NetworkEntityManagerPlayerProxy>();
        proxy.AddComponent<CharacterMotorSimple>();
        proxy.AddComponent<NetMovementProxy>();
        proxy.AddComponent<CharacterAnimationInputs>();
        proxy.AddComponent<PlayerProxyRPCRouter>();

        NetworkInstantiateConfig config = server.AddComponent<NetworkInstantiateConfig>();
        config.OwnerObject = owner;
        config.ProxyObject = proxy;
        return server.GetComponent<NetworkView>();
    }

    private static GameObject Prefab(string name)
    {
        var obj = new GameObject(name);
        obj.SetActive(false);
        obj.AddComponent<NetworkView>();
        return obj;
    }
}
