using uLink;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Builds what the game's first scene holds: the managers that the code reaches through
/// Singleton&lt;T&gt;.Instance and FindObjectOfType, and the network prefabs by name. No art.
/// The tests build their world through this same code.
/// </summary>
public static partial class GameSetup
{
    /// <summary>
    /// headless: the server build (the player started with -batchmode), else a display build.
    /// </summary>
    public static void Build(bool headless)
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<DeluxeEyeAdaptation>();
        camera.AddComponent<CameraManager>();
        // The image effects the options switch; the one camera is both the world's and the weapons'.
        camera.AddComponent<SSAOPro>();
        camera.AddComponent<AmplifyMotionEffect>();
        camera.AddComponent<SENaturalBloomAndDirtyLens>();
        camera.AddComponent<TOD_Rays>();
        camera.AddComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
        PostEffectManager postEffects = camera.AddComponent<PostEffectManager>();
        postEffects.WorldCamera = camera.GetComponent<Camera>();
        postEffects.WeaponCamera = camera.GetComponent<Camera>();

        // The console starts first, so it keeps the log of the autoexec lines that GameManager's Start runs.
        Manager<ConsoleManager>(3);
        Manager<GameManager>(1).HeadlessBuild = headless;
        Manager<NetworkManager>(2);
        // The construction's own raycast collider sits on the ghosts' layer (12), which no world cast
        // includes, so it stands in nobody's way at the origin.
        Manager<ConstructionManager>(4, x => x.MagicalAnchorRaycastCollider = new GameObject("MagicalAnchor") { layer = 12 }.AddComponent<SphereCollider>());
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
        Manager<ChatManager>(9);
        Manager<OptionsManager>(0, x => x.Mixer = new UnityEngine.Audio.AudioMixer());
        Manager<PerformanceAnalyser>();
        Manager<InstantDebug>();
        Manager<EntityTracker>();
        Manager<MachineNetworkManager>();
        Manager<ServerDirector>();
        Manager<DisabledTransformStore>();
        Manager<EventSystem>();

        Manager<GameObjectPool>(0, x => x.Prefabs = new GameObject[0]);

        Prefabs.Clear();
        Attachments.Clear();
        BuildItems();
        BuildCombat();
        BuildWorld();
        BuildPlayer();
        BuildUI();
        BuildOptions();

        Manager<NetworkObjectPool>(0, x =>
        {
            x.NetworkPrefabObjects = Prefabs.ToArray();
            x.GlobalAttachmentList = Attachments.ToArray();
        });
    }

    /// <summary>
    /// The network prefabs, registered by name with the NetworkObjectPool.
    /// </summary>
    private static readonly System.Collections.Generic.List<NetworkView> Prefabs = new System.Collections.Generic.List<NetworkView>();

    private static readonly System.Collections.Generic.List<ConstructionAttachment> Attachments = new System.Collections.Generic.List<ConstructionAttachment>();

    /// <summary>
    /// A scene object holding the manager; the scene's references are set before it wakes.
    /// </summary>
    private static T Manager<T>(int viewId = 0, System.Action<T> wire = null) where T : Component
    {
        var obj = new GameObject(typeof(T).Name);
        obj.SetActive(false);
        if (viewId != 0)
        {
            obj.AddComponent<NetworkView>()._manualViewID = viewId;
        }
        T manager = obj.AddComponent<T>();
        if (wire != null)
        {
            wire(manager);
        }
        obj.SetActive(true);
        return manager;
    }

    internal static GameObject Prefab(string name)
    {
        var obj = new GameObject(name);
        obj.SetActive(false);
        obj.AddComponent<NetworkView>();
        return obj;
    }
}
