/*
 * Holds the server's bookkeeping for network groups and the views in them. NetworkGroupData lists
 * a group's fully and partially subscribed players and its views. NetworkViewData holds one view's
 * group, spawn data, and cached creation, destruction and buffered RPC streams. Reset returns
 * pooled streams before the record is reused.
 */
using UnityEngine;
using uLink;
using System.Collections.Generic;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;

public class NetworkGroupData {
    public int GroupId;
    public List<NetworkPlayer> SubscribedPlayers;
    public List<NetworkPlayer> PartiallySubscribedPlayers;

    public List<NetworkViewData> Views;


    public NetworkGroupData() {
        SubscribedPlayers = new List<NetworkPlayer>();
        Views = new List<NetworkViewData>();
        PartiallySubscribedPlayers = new List<NetworkPlayer>();
    }
}

public class NetworkViewData {
    public int GroupId;

    public bool ManuallyManaged;
    public bool RequiresInstantSpawn;


    ///<summary>
    /// Can be null when the view don't exist locally
    /// </summary>
    public NetworkView NetworkView;

    public NetworkViewID ViewID;


    /// <summary>
    /// Creation and destruction RPCs are cached separately to enable caching during a frame,
    /// and avoid flooding clients with unreal instantiations.
    /// </summary>
    public List<BufferedRPCConfig> BufferedRPCs;
    public BufferedRPCConfig CreationRPC;
    public BufferedRPCConfig OwnerCreationRPC;
    public BufferedRPCConfig DestructionRPC;

    public Vector3 InitialPosition;
    public Quaternion InitialRotation;
    public ushort PrefabId;
    public int InitialData;

    public NetworkViewData() {
        BufferedRPCs = new List<BufferedRPCConfig>();
    }

    public void Reset() {
        // -1 marks a view that belongs to no group.
        GroupId = -1;

        ManuallyManaged = false;

        NetworkManager netMgr = Singleton<NetworkManager>.Instance;

        // Each stream goes back to the pool once and its field is set to null, so a second Reset
        // won't release it again.
        if (CreationRPC.Stream != null) {
            netMgr.BitStreamPool.Release(CreationRPC.Stream);

            CreationRPC.Stream = null;
        }

        if (DestructionRPC.Stream != null) {
            netMgr.BitStreamPool.Release(DestructionRPC.Stream);

            DestructionRPC.Stream = null;
        }


        // Buffered streams can be shared by several views, so a stream is released only when its
        // last reference is dropped.
        for (int i = 0; i < BufferedRPCs.Count; i++) {
            BufferedRPCConfig buffer = BufferedRPCs[i];

            // reduce stream refs with this configuration
            buffer.Stream.RemoveReference();

            // if this was the last reference, it's ready to reuse
            if (!buffer.Stream.HasReference()) {
                netMgr.BitStreamPool.Release(buffer.Stream);
            }
        }

        // Clearing after the loop keeps a later Reset from dropping the same references twice.
        BufferedRPCs.Clear();
    }
}
