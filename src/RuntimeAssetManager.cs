/*
 * Resolves a prefab name to a GameObject, preferring the server prefab registered with
 * NetworkObjectPool and otherwise loading it from Resources once and caching it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RuntimeAssetManager : Singleton<RuntimeAssetManager>
{
    public GameObject LevelRoot;
    private readonly Dictionary<string, GameObject> _loadedPrefabs;

    public RuntimeAssetManager()
    {
        _loadedPrefabs = new Dictionary<string, GameObject>();
    }

    private void Start()
    {

    }

    public GameObject LoadPrefab(string prefab)
    {
        GameObject result;
        var registered = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefab);

        if (registered != null)
        {
            return registered.Server.Prefab.gameObject;
        }

        // A failed Resources load caches null as well, so a missing name is not loaded again.
        if (!_loadedPrefabs.TryGetValue(prefab, out result))
        {
            result = (GameObject)Resources.Load(prefab);
            _loadedPrefabs[prefab] = result;
        }
        
        return result;
    }
}
