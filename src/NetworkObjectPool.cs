/*
 * Keeps networked prefabs addressable by a numeric id or a case-insensitive name, and recycles
 * their instances through per-prefab stacks. Awake turns each prefab into a config that holds
 * separate server, owner and proxy pool configs, keyed by a 1-based id and by lowercased name.
 * Variants that resolve to the same NetworkView share one pool config. ProduceInstance picks the
 * variant for the target, and CreateInstance either pops a pooled instance, builds a new one, or
 * hands non-pooled prefabs to NetworkInstantiatorUtility. DestroyInstance finds the pool through
 * the instance's prefab string and pushes the instance back inactive, while InitializePools or
 * ExpandPools prewarm the stacks and DestroyPool empties them.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;
using NetworkView = uLink.NetworkView;

public class NetworkObjectPool : Singleton<NetworkObjectPool>
{
	
    /// <summary>
    /// Order matters: each prefab's position plus one becomes its network identifier in Awake, so
    /// reordering this array changes the id of every prefab after the change.
    /// </summary>
    public NetworkView[] NetworkPrefabObjects;
    /// <summary>
    /// When set, GetPrefabPoolConfig masks every pooling request to false, so instances are always
    /// created and destroyed through NetworkInstantiatorUtility.
    /// </summary>
    public bool DisablePooling;

    /// <summary>
    /// An attachment's position plus one is the id that GetAttachmentId hands out and
    /// GetConstructionAttachmentById accepts.
    /// </summary>
    public ConstructionAttachment[] GlobalAttachmentList;

    /// <summary>
    /// Lowercased attachment name mapped to its 1-based id; it stays null until Awake builds it.
    /// </summary>
    private Dictionary<string, int> _attachmentIdLookup;

    /// <summary>
    /// Identifier to config; ids start at 1, so 0 never resolves.
    /// </summary>
    private readonly Dictionary<ushort, NetworkInstantiateConfigInternal> _identifierLookup;
    /// <summary>
    /// Lowercased prefab name mapped to the same config objects held in _identifierLookup.
    /// </summary>
    private readonly Dictionary<string, NetworkInstantiateConfigInternal> _configCache;
    /// <summary>
    /// One pool config per distinct NetworkView. For example, an owner variant with no OwnerObject
    /// falls back to the main prefab and so shares the server variant's stack.
    /// </summary>
    private readonly Dictionary<NetworkView, PooledNetworkObjectConfig> _objectPools;
	/// <summary>
	/// Maps lowercased prefab names, with and without a "(clone)" suffix, to pool configs; the
	/// public DestroyInstance resolves instances through this map.
	/// </summary>
	private readonly Dictionary<string, PooledNetworkObjectConfig> _objectPoolLookup;
    /// <summary>
    /// Memo of ToLower results, keyed by the original string.
    /// </summary>
    private readonly Dictionary<string, string> _lowerCaseMap;

    public NetworkObjectPool()
    {
        // The dictionaries are readonly, so they must be created here rather than in Awake.
        this._configCache = new Dictionary<string, NetworkInstantiateConfigInternal>();
        this._identifierLookup = new Dictionary<ushort, NetworkInstantiateConfigInternal>();
        this._objectPools = new Dictionary<NetworkView, PooledNetworkObjectConfig>();
        this._objectPoolLookup = new Dictionary<string, PooledNetworkObjectConfig>();
        this._lowerCaseMap = new Dictionary<string, string>();
    }

    public override void Awake()
    {
        // The ushort counter gives each prefab identifier x + 1, so the third entry gets id 3.
        for (ushort x = 0; x < this.NetworkPrefabObjects.Length; x++)
        {
            var obj = this.NetworkPrefabObjects[x];
            this.BuildConfig(obj.name, obj, (ushort) (x + 1));
        }

        this._attachmentIdLookup = new Dictionary<string, int>();

        // Attachment ids count from 1 to match the id - 1 in GetConstructionAttachmentById; a
        // repeated name keeps the later index.
        int idx = 1;
        foreach (var attachment in this.GlobalAttachmentList)
        {
            this._attachmentIdLookup[attachment.name.ToLower()] = idx;
            idx++;
        }

        base.Awake();
    }

    public int GetAttachmentId(string prefab)
    {
        // Matching ignores case; a name missing from GlobalAttachmentList throws
        // KeyNotFoundException.
        return this._attachmentIdLookup[this.ToLower(prefab)];
    }

    public ConstructionAttachment GetConstructionAttachmentById(int id)
    {
        // Undoes the 1-based numbering from Awake: id 1 reads element 0, and 0 or an id past the
        // list length throws IndexOutOfRangeException.
        return this.GlobalAttachmentList[id - 1];
    }

    public NetworkInstantiateConfigInternal GetPrefabConfig(ushort id)
    {
        NetworkInstantiateConfigInternal config;
        // An unknown id logs an error and yields null instead of throwing.
        if (!this._identifierLookup.TryGetValue(id, out config))
        {
			Debug.LogError("Unknown object ID specified " + id);
            return null;
        }

        return config;
    }

    public NetworkInstantiateConfigInternal GetPrefabConfig(string prefabName)
    {
        NetworkInstantiateConfigInternal config;
        // Unlike the id overload, a missing name returns null without logging.
        if (!this._configCache.TryGetValue(this.ToLower(prefabName), out config))
        {
            return null;
        }

        return config;
    }

    public NetworkView ProduceInstance(NetworkInstantiateConfigInternal config, ENetworkTarget target, NetworkInstantiateArgs args)
    {
        // Server and Owner select their own variants; every other target gets the Proxy variant.
        return this.CreateInstance(target == ENetworkTarget.Server ? config.Server : (target == ENetworkTarget.Owner ? config.Owner : config.Proxy), args);
    }

    public NetworkView ProduceInstance(ushort id, ENetworkTarget target, NetworkInstantiateArgs args)
    {
        NetworkInstantiateConfigInternal config;

        if (!this._identifierLookup.TryGetValue(id, out config))
        {
			Debug.LogError("Unknown object ID specified " + id);
            return null;
        }

        return this.ProduceInstance(config, target, args);
    }

    public NetworkView ProduceInstance(string prefabName, ENetworkTarget target, NetworkInstantiateArgs args)
    {
        NetworkInstantiateConfigInternal config;
        if (!this._configCache.TryGetValue(this.ToLower(prefabName), out config))
        {
			Debug.LogError("Unknown object name specified " + prefabName);
            return null;
        }

        return this.ProduceInstance(config, target, args);
    }

    public void DestroyInstance(NetworkView view)
	{	
		PooledNetworkObjectConfig config;

		// The prefab string is lowercased and matched against the names registered in
		// GetPrefabPoolConfig, including the "(clone)" form. No match sends the view to the direct
		// destroyer.
		if (!this._objectPoolLookup.TryGetValue(this.ToLower(view.ToPrefabString()), out config))
		{
			this.DestroyWithoutPool(view);
			return;
		}

		// OnNetDestroy reaches the instance's scripts before it is recycled, and
		// DontRequireReceiver keeps objects without a handler silent. The fallback path above
		// sends no such message.
		view.SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);
		DestroyInstance(config, view);
    }

    public void InitializePools(bool forServer)
    {
        foreach (var obj in this._configCache)
        {
            //Preload everything on the server as a pre-instantiation
            if (forServer)
            {
                // On the server only the server variant is prewarmed; -1 fills the pool to the
                // config's InitialPool.
                this.ExpandPool(obj.Value.Server, -1);
            }
            else
            {
                // Clients prewarm both the proxy and owner variants. When the two share a pool
                // config, the second call finds the stack already at its target size and adds
                // nothing.
                this.ExpandPool(obj.Value.Proxy, -1);
                this.ExpandPool(obj.Value.Owner, -1);
            }
        }
    }

    public void DestroyAllPools()
    {
        // The pool configs stay registered and only their instances and containers go, so
        // ExpandPool can refill them later.
        foreach (var pool in this._objectPools)
            this.DestroyPool(pool.Value);
    }

    private NetworkInstantiateConfigInternal BuildConfig(string prefabName, NetworkView prefab, ushort identifier)
    {
        var iPrefabConfig = prefab.GetComponent<NetworkInstantiateConfig>();
        // Names are stored lowercased, which makes every name lookup case-insensitive.
        prefabName = this.ToLower(prefabName);

        // A prefab without NetworkInstantiateConfig is logged and skipped, so neither its id nor
        // its name is registered.
        if (iPrefabConfig == null)
        {
            Debug.LogError("This shouldn't happen...");
            return null;
        }

        // Server uses the prefab itself, while owner and proxy use their own objects when set and
        // otherwise fall back to the prefab. Owner always asks for no pooling and no initial size,
        // so it is pooled only when it shares a config with a pooled variant.
        NetworkInstantiateConfigInternal config = new NetworkInstantiateConfigInternal
                                                      {
                                                          Server =
                                                              this.GetPrefabPoolConfig(
                                                                  prefab,
                                                                  iPrefabConfig.PoolServer,
                                                                  iPrefabConfig.InitialPoolServer,
                                                                  prefabName),
                                                          Owner =
                                                              this.GetPrefabPoolConfig(
                                                                  iPrefabConfig.OwnerObject == null
                                                                      ? prefab
                                                                      : iPrefabConfig.OwnerObject.uLinkNetworkView(),
                                                                  false,
                                                                  0,
                                                                  prefabName),
                                                          Proxy =
                                                              this.GetPrefabPoolConfig(
                                                                  iPrefabConfig.ProxyObject == null
                                                                      ? prefab
                                                                      : iPrefabConfig.ProxyObject.uLinkNetworkView(),
                                                                  iPrefabConfig.PoolProxy,
                                                                  iPrefabConfig.InitialPoolClient,
                                                                  prefabName),
                                                          AddToDefaultGroup =
                                                              iPrefabConfig.AddToDefaultGroup,
                                                          RequiresInstantSpawn =
                                                              iPrefabConfig.RequiresInstantSpawn,
                                                          Identifier = identifier
                                                      };

        // Both lookups point at one config object. A later prefab with the same lowercased name
        // replaces the earlier name entry, but the earlier id entry stays.
        this._identifierLookup[identifier] = config;
        this._configCache[prefabName] = config;
        return config;
    }

    private PooledNetworkObjectConfig GetPrefabPoolConfig(
        NetworkView prefab,
        bool isPooled,
        int initialPool,
        string original = "")
    {
        if (prefab == null)
        {
            Debug.LogError("No networkview on prefab in networkConfig " + original);
            return null;
        }

        // A prefab with a manual view ID is rejected, which leaves that variant null in the built
        // config.
        if (prefab._manualViewID != 0)
        {
            Debug.LogError("Prefab viewID must be set to Allocated or Unassigned", prefab);
            return null;
        }

        // DisablePooling overrides the prefab's own pooling flag.
        isPooled = isPooled && !this.DisablePooling;

        PooledNetworkObjectConfig config;
        if (!this._objectPools.TryGetValue(prefab, out config))
        {
            config = new PooledNetworkObjectConfig
                         {
                             Prefab = prefab,
                             IsPooled = isPooled,
                             InitialPool = initialPool
                         };

            // The prefab's root GameObject is recorded in prefabRoot, which is what SetActive
            // toggles.
            this._objectPools[prefab] = config;
            prefab.prefabRoot = prefab.transform.root.gameObject;
			// Registering the "(clone)" form as well lets DestroyInstance match the names of
			// instantiated copies.
			this._objectPoolLookup[this.ToLower(prefab.name)] = config;
			this._objectPoolLookup[this.ToLower(prefab.name + "(clone)")] = config;
        }

        // Reaching a config again through another variant merges the settings: it is pooled if any
        // request pools, and it keeps the largest initial size. For example, server asking for 10
        // pooled and proxy for 4 pooled on the same view gives one pooled config with InitialPool
        // 10.
        config.IsPooled = config.IsPooled || isPooled;
        config.InitialPool = Mathf.Max(config.InitialPool, initialPool);
        return config;
    }

    public NetworkView CreateInstance(PooledNetworkObjectConfig config, NetworkInstantiateArgs args)
    {
        NetworkView view;

        // Non-pooled prefabs bypass the stacks entirely.
        if (!config.IsPooled)
        {
            view = NetworkInstantiatorUtility.Instantiate(config.Prefab, args);
            return view;
        }

        if (config.Pool.Count > 0)
        {
            // A recycled instance is detached from its pool container and set up before it is
            // reactivated, so OnEnable handlers run after the setup.
            view = config.Pool.Pop();
            view.transform.parent = null;
            args.SetupNetworkView(view);
            SetActive(view, true);
        }
        else
        {
            // An empty stack grows on demand. The new copy is deactivated before setup and only
            // then activated, and it gets the same destroyOnFinalDisconnect setting as prewarmed
            // copies.
            view = (NetworkView) Object.Instantiate(config.Prefab);
            SetActive(view, false);
            view.transform.parent = null;
            view.destroyOnFinalDisconnect = false;
            args.SetupNetworkView(view);
            SetActive(view, true);
        }

        return view;
    }

    private void DestroyInstance(PooledNetworkObjectConfig config, NetworkView instance)
    {
		// On both paths the view ID is unassigned and the initial data stream goes back to
		// NetworkManager's BitStreamPool. Nulling the field keeps a recycled instance from
		// pointing at a released stream.
		instance.SetUnassignedViewID();
        Singleton<NetworkManager>.Instance.BitStreamPool.Release(instance.initialData);
        instance.initialData = null;

        if (!config.IsPooled)
        {
            NetworkInstantiatorUtility.Destroy(instance);
            return;
        }

        // Pooled instances are parked inactive under the pool container and are the first ones
        // CreateInstance pops next (last in, first out).
        SetActive(instance, false);
        instance.transform.parent = config.GroupContainer;
        config.Pool.Push(instance);
    }

	private void DestroyWithoutPool(NetworkView view)
	{
		// Same teardown as the non-pooled branch of the private DestroyInstance, plus a warning.
		Debug.LogWarning("Destroying prefab with default destroyer because no pool config was found: " + view.name);
		
		view.SetUnassignedViewID();
        Singleton<NetworkManager>.Instance.BitStreamPool.Release(view.initialData);
        view.initialData = null;
		
		NetworkInstantiatorUtility.Destroy(view);	
	}

    public void ExpandPool(PooledNetworkObjectConfig config, int count = -1)
    {
        // Non-pooled configs never get a container or prebuilt copies.
        if (!config.IsPooled)
            return;

        if (config.GroupContainer == null)
        {
            // The container is created once and placed under this object; DestroyPool nulls it, so
            // the next call builds a new one.
            config.GroupContainer = new GameObject(config.Prefab.name + " Pool").transform;
            config.GroupContainer.transform.parent = this.transform;
        }

        // count is a target size, not an amount to add, and -1 means InitialPool.
        if (count == -1)
            count = config.InitialPool;

        // Only the shortfall is built: a pool holding 3 with count 5 gains 2, and a pool holding 5
        // or more gains none.
        for (int x = config.Pool.Count; x < count; x++)
        {
            var view = (NetworkView)Object.Instantiate(config.Prefab);
            view.destroyOnFinalDisconnect = false;
            SetActive(view, false);
            view.transform.parent = config.GroupContainer;
            config.Pool.Push(view);
        }
    }

    public void DestroyPool(PooledNetworkObjectConfig config)
    {
        // Without a NetworkManager instance the call does nothing, so the stack and container stay
        // as they are.
        if (!Singleton<NetworkManager>.HasInstance())
        {
            return;
        }

        // Clearing the stack only drops references; the parked objects are destroyed with the
        // container, because ExpandPool and DestroyInstance parent them under it.
        config.Pool.Clear();

        if (config.GroupContainer != null)
        {
            Destroy(config.GroupContainer.gameObject);
            config.GroupContainer = null;
        }
    }

    private string ToLower(string value)
    {
        string result;
        // Each distinct input is lowered once, and later calls reuse the cached string.
        if (!this._lowerCaseMap.TryGetValue(value, out result))
        {
            result = value.ToLower();
            this._lowerCaseMap[value] = result;
        }
        return result;
    }

    private static void SetActive(NetworkView instance, bool value)
    {
        // Activation is applied to prefabRoot rather than to the view's own GameObject.
        instance.prefabRoot.SetActive(value);
    }

    public void ExpandPools(int amount)
    {
        // amount is a target size for every pool, as in ExpandPool, and -1 fills each pool to its
        // InitialPool.
        foreach (var obj in this._objectPools)
        {
            this.ExpandPool(obj.Value, amount);
        }
    }
}
