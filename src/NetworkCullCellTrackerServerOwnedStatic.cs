/*
 * Assigns a stationary server object to the network group of its spawn cell once, when it is
 * instantiated on the server; nothing here moves it to another group later.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;

public class NetworkCullCellTrackerServerOwnedStatic : HurtMonoBehavior
{

    private Transform _transform;

    public void Awake()
    {
        _transform = transform;
    }

    /// <summary>
    /// Server instantiation
    /// </summary>
    public void OnNetInstantiate()
    {
        //don't run on clients
        if (!Network.isServer)
        {
            return;
        }

        Vector3 refPosition = _transform.position;

        int groupId = Singleton<NetworkCullManager>.Instance.GetGroupByPosition(refPosition);

        Singleton<NetworkManager>.Instance.SetObjectGroup(this.networkView, groupId);
    }
}
