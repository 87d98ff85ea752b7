// Stand-in for uLink (MuchDifferent networking): NetworkView, uLink.MonoBehaviour, the RPC attribute, network instantiation and the extensions.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace uLink
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RPCAttribute : Attribute
    {
    }

    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private NetworkView _networkView;

        public NetworkView networkView
        {
            get
            {
                if (_networkView == null || _networkView.gameObject != gameObject)
                {
                    _networkView = GetComponent<NetworkView>();
                }
                return _networkView;
            }
        }
    }

    // Scripts on the same GameObject receive the view's RPCs; only the observed one when it is set.
    public class NetworkView : MonoBehaviour
    {
        public UnityEngine.MonoBehaviour observed;

        private static readonly Dictionary<NetworkViewID, NetworkView> _views = new Dictionary<NetworkViewID, NetworkView>();
        private static readonly Dictionary<(Type, string), MethodInfo> _rpcMethods = new Dictionary<(Type, string), MethodInfo>();

        private NetworkViewID _viewID;
        private NetworkPlayer _owner;
        private GameObject _prefabRoot;
        private string _prefabName;

        // A scene view's fixed id; 0 for views given an id at run time.
        public int _manualViewID;
        public bool destroyOnFinalDisconnect = true;
        public BitStream initialData;

        public NetworkViewID viewID => _viewID.isUnassigned && _manualViewID != 0 ? new NetworkViewID(_manualViewID, NetworkPlayer.server) : _viewID;

        public NetworkPlayer owner => _owner;

        public bool isMine => _owner == Network.player;

        public bool isOwner => _owner == Network.player;

        // The object that pooling shows and hides; while unset (or left pointing outside this object's
        // hierarchy by a copy), the view's root.
        public GameObject prefabRoot
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (_prefabRoot != null && t.gameObject == _prefabRoot)
                    {
                        return _prefabRoot;
                    }
                }
                return transform.root.gameObject;
            }
            set { _prefabRoot = value; }
        }

        public static NetworkView Find(NetworkViewID viewID)
        {
            if (_views.TryGetValue(viewID, out NetworkView view) && view != null && view.viewID == viewID)
            {
                return view;
            }
            // Scene views with a manual id are found the first time by looking at every view.
            foreach (NetworkView candidate in FindObjectsOfType<NetworkView>())
            {
                if (candidate.viewID == viewID)
                {
                    _views[viewID] = candidate;
                    return candidate;
                }
            }
            return null;
        }

        public void SetViewID(NetworkViewID viewID, NetworkPlayer owner)
        {
            Unregister();
            _viewID = viewID;
            _owner = owner;
            _views[viewID] = this;
        }

        public void SetViewID(NetworkViewID viewID, NetworkMessageInfo info) => SetViewID(viewID, info.sender);

        public void SetUnassignedViewID()
        {
            Unregister();
            _viewID = NetworkViewID.unassigned;
        }

        public string ToPrefabString() => _prefabName ?? gameObject.name;

        internal void SetPrefabName(string name) => _prefabName = name;

        private void Unregister()
        {
            if (_views.TryGetValue(viewID, out NetworkView view) && ReferenceEquals(view, this))
            {
                _views.Remove(viewID);
            }
        }

        private void OnDestroy() => Unregister();

        public void RPC(string name, NetworkPlayer target, params object[] args) => RPC(0, name, target, args);

        public void RPC(NetworkFlags flags, string name, NetworkPlayer target, params object[] args) =>
            Network.SendRPC(this, flags, name, target, Network.Serialize(args));

        public void RPC(string name, RPCMode mode, params object[] args) => Network.SendRPC(this, 0, name, mode, Network.Serialize(args));

        // Runs the RPC on every script of this object that declares it, reading the parameters from the
        // arguments in order; a trailing NetworkMessageInfo parameter gets info.
        internal void Receive(string name, byte[] args, NetworkMessageInfo info)
        {
            bool found = false;
            foreach (UnityEngine.MonoBehaviour script in observed != null ? new[] { observed } : GetComponents<UnityEngine.MonoBehaviour>())
            {
                MethodInfo method = FindRPC(script.GetType(), name);
                if (method == null)
                {
                    continue;
                }
                found = true;
                try
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    var values = new object[parameters.Length];
                    var stream = new BitStream(args, false);
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Type type = parameters[i].ParameterType;
                        values[i] = type == typeof(NetworkMessageInfo) ? info : stream.ReadObject(type);
                    }
                    method.Invoke(script, values);
                }
                catch (Exception e)
                {
                    Debug.LogError("uLink: RPC " + name + " on " + gameObject.name + " failed: " + (e is TargetInvocationException ? e.InnerException : e));
                }
            }
            if (!found)
            {
                Debug.LogError("uLink: no RPC receiver " + name + " on " + gameObject.name + " (" + viewID + ")");
            }
        }

        private static MethodInfo FindRPC(Type type, string name)
        {
            if (_rpcMethods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && (m.IsDefined(typeof(RPCAttribute), true) || m.IsDefined(typeof(UnityEngine.RPC), true)))
                    {
                        found = m;
                        break;
                    }
                }
            }
            _rpcMethods[(type, name)] = found;
            return found;
        }
    }

    public class NetworkInstantiateArgs
    {
        private readonly Vector3 _position;
        private readonly Quaternion _rotation;
        private readonly NetworkViewID _viewID;
        private readonly NetworkPlayer _owner;
        private readonly string _proxyPrefab;
        private readonly string _ownerPrefab;
        private readonly string _serverPrefab;
        private readonly BitStream _initialData;

        public NetworkInstantiateArgs(Vector3 position, Quaternion rotation, NetworkViewID viewID, NetworkPlayer owner, int group,
            string proxyPrefab, string ownerPrefab, string serverPrefab, string cellAuthPrefab, string cellProxyPrefab,
            int flags, bool isManual, BitStream initialData)
        {
            _position = position;
            _rotation = rotation;
            _viewID = viewID;
            _owner = owner;
            _proxyPrefab = proxyPrefab;
            _ownerPrefab = ownerPrefab;
            _serverPrefab = serverPrefab;
            _initialData = initialData;
        }

        public void SetupNetworkView(NetworkView view)
        {
            view.SetViewID(_viewID, _owner);
            view.initialData = _initialData;
            view.SetPrefabName(Network.isServer ? _serverPrefab : _owner == Network.player ? _ownerPrefab : _proxyPrefab);
            view.transform.position = _position;
            view.transform.rotation = _rotation;
        }
    }

    public static class NetworkInstantiatorUtility
    {
        public static NetworkView Instantiate(NetworkView prefab, NetworkInstantiateArgs args)
        {
            // The copy wakes once its view is set up, so its scripts see their owner and id.
            var view = UnityEngine.Object.Instantiate(prefab);
            args.SetupNetworkView(view);
            view.gameObject.SetActive(true);
            return view;
        }

        public static void Destroy(NetworkView view)
        {
            view.SetUnassignedViewID();
            UnityEngine.Object.Destroy(view.prefabRoot);
        }
    }

}

// Reached without a using directive, so it lives in the global namespace.
public static class uLinkExtensions
{
    public static uLink.NetworkView uLinkNetworkView(this UnityEngine.GameObject gameObject) => gameObject.GetComponent<uLink.NetworkView>();

    public static uLink.NetworkView uLinkNetworkView(this UnityEngine.Component component) => component.GetComponent<uLink.NetworkView>();
}
