/*
 * Removes an object, or chosen parts of it, according to its network role under uLink. Awake
 * handles clients joining an already connected game, uLink_OnServerInitialized the server, and
 * OnNetInstantiate checks all four flags, using the nearest NetworkView up the hierarchy to tell
 * an owning client from a proxy. DestroyIt removes only the listed components and children when
 * either list has entries, and the whole GameObject otherwise.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// This class is used for removing environemnt objects, particles and other things from various networkings and different platforms.
/// </summary>
public class RemoveOnNetwork : MonoBehaviour
{
    public bool RemoveWhenServer;
    public bool RemoveWhenProxy;
    public bool RemoveWhenOwnerClient;
    public bool RemoveWhenClient;

    public UnityEngine.Component[] ComponentsToDestroy;
    public GameObject[] ChildrenToDestroy;

    void Awake()
    {
        // Without a GameManager the connection state cannot be read, so nothing is removed here.
        if (!Singleton<GameManager>.HasInstance())
            return;

        if (Singleton<GameManager>.Instance.State == EGameState.Connected && RemoveWhenClient && !uLink.Network.isServer)
        {
            DestroyIt();
        }
    }

    void uLink_OnServerInitialized()
    {
        if (RemoveWhenServer && uLink.Network.isServer)
        {
            DestroyIt();
        }
    }

    public void OnNetInstantiate()
    {
        var nv = GetNetworkView();

        if (RemoveWhenClient && !uLink.Network.isServer)
        {
            DestroyIt();
        }
        if (RemoveWhenServer && uLink.Network.isServer)
        {
            DestroyIt();
        }
        // The proxy and owner checks need a NetworkView on this object or an ancestor; without one
        // they are skipped.
        if (nv != null)
        {
            if (RemoveWhenProxy && uLink.Network.isClient && !nv.isMine)
            {
                DestroyIt();
            }
            if (RemoveWhenOwnerClient && uLink.Network.isClient && nv.isMine)
            {
                DestroyIt();
            }
        }
    }

    private void DestroyIt()
    {
        // Null entries in the lists are skipped; DestroyImmediate removes each item at once rather
        // than at the end of the frame.
        if ((ComponentsToDestroy != null && ComponentsToDestroy.Length > 0) || (ChildrenToDestroy != null && ChildrenToDestroy.Length > 0))
        {
            if (ComponentsToDestroy != null && ComponentsToDestroy.Length > 0)
            {
                for (int i = 0; i < ComponentsToDestroy.Length; i++)
                {
                    if (ComponentsToDestroy[i] != null)
                        DestroyImmediate(ComponentsToDestroy[i]);
                }
            }
            if (ChildrenToDestroy != null && ChildrenToDestroy.Length > 0)
            {
                for (int i = 0; i < ChildrenToDestroy.Length; i++)
                {
                    if (ChildrenToDestroy[i] != null)
                        DestroyImmediate(ChildrenToDestroy[i]);
                }
            }

        }
        else
        {
            DestroyImmediate(gameObject);
        }
    }

    uLink.NetworkView GetNetworkView()
    {
        // Walks from this transform up through its parents and returns the first NetworkView
        // found.
        Transform current = transform;
        while (current != null)
        {
            uLink.NetworkView nv = current.GetComponent<uLink.NetworkView>();
            if (nv)
                return nv; // Found a parent that contains at least one NetworkView.

            current = current.parent;
        }
        return null; // Reached the top of the hierarchy, but no NetworkView is defined.
    }


}
