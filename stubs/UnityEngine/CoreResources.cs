// Stand-in for Unity's engine (UnityEngine): Resources, served from assets registered by the set-up code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        // Makes an asset loadable under a path. A GameObject becomes a prefab: it leaves the scene,
        // never runs, and its root counts as active, so its clones come out active. Build it
        // inactive (SetActive(false) before adding components) so that no Awake runs on it.
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go)
            {
                go.IsAsset = true;
                go.SetActiveSilently(true);
            }
            _assets[Normalise(path)] = asset;
        }

        internal static void Clear() => _assets.Clear();

        private static string Normalise(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(GameObject));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        // A path nothing was registered under gives a blank placeholder of the asked type.
        public static Object Load(string path, Type type)
        {
            string key = Normalise(path);
            if (_assets.TryGetValue(key, out Object asset) && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            Debug.LogWarning("Resources.Load: nothing registered as " + type.Name + " under '" + key + "'; using a blank placeholder.");
            string name = key.Substring(key.LastIndexOf('/') + 1);
            Object placeholder;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                var go = new GameObject(name);
                go.IsAsset = true;
                placeholder = go;
            }
            else
            {
                placeholder = (Object)Activator.CreateInstance(type, true);
                placeholder.name = name;
            }
            if (asset is null)
            {
                _assets[key] = placeholder;
            }
            return placeholder;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalise(path);
            return _assets.Where(a => (folder.Length == 0 || a.Key.StartsWith(folder + "/")) && a.Value is T)
                .Select(a => (T)a.Value).ToArray();
        }

        public static void UnloadUnusedAssets()
        {
        }
    }
}
