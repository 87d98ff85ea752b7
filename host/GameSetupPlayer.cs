using uLink;
using UnityEngine;

/// <summary>
/// The scene's Player objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildPlayer()
    {
        Prefabs.Add(PlayerPrefab());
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
        server.GetComponent<NetworkView>().observed = server.AddComponent<PlayerServerRPCRouter>();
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
        proxy.GetComponent<NetworkView>().observed = proxy.AddComponent<PlayerProxyRPCRouter>();

        NetworkInstantiateConfig config = server.AddComponent<NetworkInstantiateConfig>();
        config.OwnerObject = owner;
        config.ProxyObject = proxy;
        return server.GetComponent<NetworkView>();
    }
}

