/*
 * Gives each child object of a networked root its own network view, because views cannot sit below
 * the root. On the server, OnNetInstantiate creates or reuses the child views and allocates an id
 * for each. It registers them with the network manager and sends the id array to other peers in a
 * buffered IV call. Clients receive IV, create matching views in the same index order and bind
 * each one to its id, so ChildObjects must be ordered the same on both sides. OnNetDestroy
 * forwards destruction to every child and releases or clears the ids.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

public class NestedNetworkViews : HurtMonoBehavior {
    public GameObject[] ChildObjects;

    /// <summary>
    /// Must be populated on the server! The server needs to know what child views are available to instantiate on clients
    /// </summary>
    [System.NonSerialized]
    [HideInInspector]
    public NetworkView[] ChildViews;

    /// <summary>
    /// The id allocated for this.ChildViews[i]
    /// </summary>
    private NetworkViewID[] _viewIds;

    /// <summary>
    /// Server auto injected NetworkView instantiation method.
    /// </summary>
    private void OnNetInstantiate() {
        if (!Network.isServer) {
            return;
        }

        // _viewIds is sized from ChildObjects, so a ChildViews array assigned beforehand must not
        // be longer than ChildObjects.
        _viewIds = new NetworkViewID[ChildObjects.Length];
        if (ChildViews == null) {
            ChildViews = new NetworkView[ChildObjects.Length];
            for (int i = 0; i < ChildObjects.Length; i++) {

                NetworkView nView = ChildObjects[i].AddComponent<NetworkView>();
                ChildViews[i] = nView;
            }
        }

        for (int i = 0; i < ChildViews.Length; i++) {
            _viewIds[i] = Singleton<NetworkManager>.Instance.AllocateNetworkViewId();

            ChildViews[i].SetViewID(_viewIds[i], NetworkPlayer.server);

            //this passes checks for initial sync
            Singleton<NetworkManager>.Instance.SetupManualView(ChildViews[i], Singleton<NetworkCullManager>.Instance.GetGroupByPosition(transform.position));

            // Children get OnNetInstantiate only after their id and group are set, so their
            // scripts see a view that is already registered.
            ChildViews[i].SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);

        }

        // OthersBuffered keeps the call buffered, so peers that connect later also receive the id
        // array.
        RPC("IV", RPCMode.OthersBuffered, new object[] { _viewIds });
    }

    /// <summary>
    /// Child objects require views, and network views cannot be parented below the root.
    /// </summary>
    /// <param name="viewIds"></param>
    /// <param name="info"></param>
    [uLink.RPC]
    public void IV(NetworkViewID[] viewIds, NetworkMessageInfo info) {
        // Stored on every peer, including the server, so that OnNetDestroy can walk the ids.
        _viewIds = viewIds;

        if (Network.isServer) {
            return;
        }

        if (ChildViews == null) {
            ChildViews = new NetworkView[ChildObjects.Length];
            for (int i = 0; i < ChildObjects.Length; i++) {
                NetworkView nView = ChildObjects[i].AddComponent<NetworkView>();
                ChildViews[i] = nView;
            }
        }
        // A length mismatch means this client's ChildObjects differ from the server's, so binding
        // stops before any child gets the wrong id.
        if (ChildViews.Length != viewIds.Length) {
            Debug.LogError("Incorrect number of child views");
            return;
        }

        for (int i = 0; i < ChildViews.Length; i++) {
            ChildViews[i].SetViewID(viewIds[i], info);

            Singleton<NetworkManager>.Instance.SetupManualViewClient(ChildViews[i], viewIds[i]);

            ChildViews[i].SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Client clean up and server notification. Fires during object destroy via RPC.
    /// </summary>
    public void OnNetDestroy() {

        //Could be a case where the client receives destroy before instantiate
        if (ChildViews == null) {
            return;
        }

        // Loops over _viewIds, so ChildViews must be at least as long. The server unregisters each
        // id, while clients only clear the id locally.
        for (int i = 0; i < _viewIds.Length; i++) {
            ChildViews[i].SendMessage("OnNetDestroy", SendMessageOptions.DontRequireReceiver);

            if (Network.isServer) {
                Singleton<NetworkManager>.Instance.RemoveManualView(_viewIds[i], gameObject);
            } else {
                ChildViews[i].SetUnassignedViewID();
            }
        }
    }

}
