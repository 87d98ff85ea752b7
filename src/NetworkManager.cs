/*
 * Keeps the server's registry of networked objects and replicates their creation and destruction
 * to clients by interest group, with the client-side RPC handlers that mirror it. NetInstantiate
 * and SetupManualView register a view in _viewData and place it through SetObjectGroup, which
 * compares old and new subscribers to send spawn or destroy messages. Players join groups through
 * InitPlayer and AddPlayerToGroup: instant-spawn views go out in one bulk BINS message, while the
 * rest wait in a per-player deferred set. The ProcessDeferred coroutine drains that set and
 * upgrades the player from partial to full subscription once it is empty. Client removals arrive
 * as BDES and are destroyed gradually from a buffer, and buffered RPCs are replayed whenever a
 * view is spawned for a player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using uLink;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using RPCMode = uLink.RPCMode;

/// <summary>
/// The network manager object controls the creation, replication and destruction of network objects.
/// </summary>
public class NetworkManager : Singleton<NetworkManager>
{
    /// <summary>
    /// Pool of streams used for RPC payloads; Update and Reset call EndFrame on it, and buffered
    /// RPC streams are handed back to it through Release once no reference remains.
    /// </summary>
    public BitStreamPool BitStreamPool;

    /// <summary>
    /// array of owned views
    /// </summary>
    readonly List<NetworkViewData> _ownedViews;

    /// <summary>
    /// Map of group ids to group data
    /// </summary>
    readonly Dictionary<int, NetworkGroupData> _networkGroups;

    /// <summary>
    /// contains information about all current network views
    /// </summary>
    readonly Dictionary<NetworkViewID, NetworkViewData> _viewData;

    /// <summary>
    /// contains the groups a player is currently subscribed to on the network
    /// </summary>
    readonly Dictionary<NetworkPlayer, List<int>> _playerGroupSubscriptions;

    /// <summary>
    /// Contains deferred spawns for players
    /// </summary>
    readonly Dictionary<NetworkPlayer, HashSet<NetworkViewData>> _playerDeferredSpawns;

    /// <summary>
    /// Contains random objects that need to be destroyed the first time they are spawned, since
    /// after a level is loaded and before deferred spawns the game manager spawns various objects.
    /// It is used to remove these objects.
    /// </summary>
    readonly HashSet<int> _deferredDestroyBuffer;

    /// <summary>
    /// Players who have been partially subscribed to particular groups, for upgrading from
    /// partial to full sub.
    /// </summary>
    readonly Dictionary<NetworkPlayer, List<int>> _partialSubscriptions;

    /// <summary>
    /// Shared by every SetObjectGroup call, so its contents are only meaningful within one call; it
    /// holds the old group's players until they are matched against the new group.
    /// </summary>
    readonly List<NetworkPlayer> _tempPlayerList; // cache list of players to avoid GC allocing a new list each group change

    /// <summary>
    /// View ids handed back by ReturnViewId, reused first-in-first-out by AllocateNetworkViewId
    /// before any fresh id is minted.
    /// </summary>
    readonly Queue<NetworkViewID> _recycledViews;

    /// <summary>
    /// Last minted view subID; Reset sets it to 10 and each new id pre-increments it, so the first
    /// id minted after a reset is 11.
    /// </summary>
    int _nextViewId;
    /// <summary>
    /// Per-view log of lifecycle events; DestroyAll switches it off while it runs and restores the
    /// previous setting afterwards.
    /// </summary>
    public ViewLogger Logger;

    /// <summary>
    /// Creates every collection up front so the readonly fields keep the same instances; Reset
    /// later empties them rather than replacing them.
    /// </summary>
    public NetworkManager()
    {
        BitStreamPool = new BitStreamPool();
        _networkGroups = new Dictionary<int, NetworkGroupData>();
        _viewData = new Dictionary<NetworkViewID, NetworkViewData>();
        _ownedViews = new List<NetworkViewData>();
        _playerGroupSubscriptions = new Dictionary<NetworkPlayer, List<int>>();
        _tempPlayerList = new List<NetworkPlayer>();
        _recycledViews = new Queue<NetworkViewID>();
        _playerDeferredSpawns = new Dictionary<NetworkPlayer, HashSet<NetworkViewData>>();
        _deferredDestroyBuffer = new HashSet<int>();
        _partialSubscriptions = new Dictionary<NetworkPlayer, List<int>>();
        Logger = new ViewLogger();
    }

    /// <summary>
    /// Runs the base singleton setup first, then Reset, which also starts the ProcessDeferred
    /// coroutine that deferred spawns and buffered destroys depend on.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        Reset();
    }

    /// <summary>
    /// Resets the network manager to a new start state. This destroys all views and resets all groups.
    /// </summary>
    public void Reset()
    {
        BitStreamPool.EndFrame();
        _ownedViews.Clear();
        _recycledViews.Clear();
        // Pooled groups, view data and subscription lists go back to ClassInstancePool before
        // their maps are cleared, since clearing first would lose the references.
        foreach (KeyValuePair<int, NetworkGroupData> networkGroup in _networkGroups)
        {
            Singleton<ClassInstancePool>.Instance.ReleaseInstance(networkGroup.Value);
        }

        _networkGroups.Clear();

        // clear all out _viewData
        foreach (KeyValuePair<NetworkViewID, NetworkViewData> networkViewData in _viewData)
        {
            NetworkViewData data = networkViewData.Value;
            // The data is reset before it returns to the pool, the same sequence NetDestroy uses
            // when releasing view data.
            data.Reset();
            Singleton<ClassInstancePool>.Instance.ReleaseInstance(data);
        }

        _viewData.Clear();

        foreach (KeyValuePair<NetworkPlayer, List<int>> playerGroupSubscriptionsList in _playerGroupSubscriptions)
        {
            Singleton<ClassInstancePool>.Instance.ReleaseInstance(playerGroupSubscriptionsList.Value);
        }

        _playerGroupSubscriptions.Clear();

        _deferredDestroyBuffer.Clear();
        _playerDeferredSpawns.Clear();
        _partialSubscriptions.Clear();
        _nextViewId = 10;
        // StopAllCoroutines runs first, so after any number of Reset calls only the coroutine
        // started here keeps running.
        StopAllCoroutines();
        StartCoroutine(ProcessDeferred());
    }

    /// <summary>
    /// Instantiates the object and creates its identity information
    /// </summary>
    public GameObject NetInstantiate(NetworkPlayer owner, string prefabName, Vector3 position, Quaternion rotation, int initialData)
    {
        // Returns null without allocating anything when the name has no pool config;
        // SpawnPrefabServer checks for that result.
        NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefabName);
        if (config == null)
        {
            return null;
        }
        // BufferedRPCs is cleared explicitly because a pooled instance can still carry entries
        // from a view it was used for earlier.
        NetworkViewData viewData = Singleton<ClassInstancePool>.Instance.GetNewInstance<NetworkViewData>();
        viewData.BufferedRPCs.Clear();
        viewData.ViewID = AllocateNetworkViewId();
        Logger.AddLogRow(viewData.ViewID, "Net instantiating ", prefabName);
        // setup initial rpc construction
        SetupInstanceRPCs(viewData, config.Identifier, position, rotation, initialData, !owner.isServer);

        viewData.GroupId = -1;

        // The server copy is built from config.Server; clients later build theirs from the Proxy
        // or Owner pools in INS and OINS.
        viewData.NetworkView = LocalInstantiate(config.Server, owner, viewData.ViewID, position, rotation, initialData);
        viewData.RequiresInstantSpawn = config.RequiresInstantSpawn;

        // The view has to be in _viewData before SetObjectGroup runs, because that method looks it
        // up by id.
        _viewData[viewData.ViewID] = viewData;
        viewData.GroupId = -1;

        // isMine is false when a client owns the view: that client receives the OINS creation RPC
        // directly, and the view is tracked in _ownedViews so FinalDestroyPlayerObjects can find
        // it when the player is torn down.
        if (!viewData.NetworkView.isMine)
        {
            RPCC(viewData.OwnerCreationRPC, owner);
            _ownedViews.Add(viewData);
        }

        // With GroupId at -1, SetObjectGroup treats this as a first placement and sends INS to
        // every player of the chosen group except the owner. Group 2 is used when
        // AddToDefaultGroup is set; otherwise the cull manager picks a group from the spawn
        // position.
        SetObjectGroup(viewData.NetworkView, config.AddToDefaultGroup ? 2 : Singleton<NetworkCullManager>.Instance.GetGroupByPosition(position));
        // Components receive OnNetInstantiate only after the view is registered and grouped, and
        // no receiver is required.
        viewData.NetworkView.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);

        return viewData.NetworkView.gameObject;
    }

    /// <summary>
    /// Sets up a manual view that is not created by a pool.
    /// </summary>
    public void SetupManualView(NetworkView view, int group)
    {
        // Registers an existing scene view on the server without the INS/DES flow. ManuallyManaged
        // makes SpawnOnClient, DestroyOnClient and the bulk group messages skip it, while it still
        // joins a group so group lookups work.
        NetworkViewData data = Singleton<ClassInstancePool>.Instance.GetNewInstance<NetworkViewData>();
        data.BufferedRPCs.Clear();
        view.prefabRoot = view.gameObject;

        // The view is set up as server-owned, with the object's name used for all three name
        // arguments.
        new NetworkInstantiateArgs(view.transform.position, view.transform.rotation, view.viewID, NetworkPlayer.server, 0,
            view.gameObject.name, view.gameObject.name, view.gameObject.name, null, null, 0, true, null
        ).SetupNetworkView(view);

        data.ViewID = view.viewID;
        data.NetworkView = view;
        data.ManuallyManaged = true;

        Logger.AddLogRow(view.viewID, "Setup manual view in group ", group);
        _viewData[view.viewID] = data;
        SetObjectGroup(view, group);
    }

    /// <summary>
    /// Sets up a manual view that is not created by a pool.
    /// </summary>
    public void SetupManualViewClient(NetworkView view, NetworkViewID viewId)
    {
        // Client counterpart: the view is only entered in _viewData under the given id so FindView
        // can resolve it; it is not placed in any group.
        NetworkViewData data = Singleton<ClassInstancePool>.Instance.GetNewInstance<NetworkViewData>();
        data.BufferedRPCs.Clear();
        view.prefabRoot = view.gameObject;

        data.ViewID = viewId;
        data.NetworkView = view;
        data.ManuallyManaged = true;

        _viewData[viewId] = data;
    }

    /// <summary>
    /// Reverses SetupManualView: the view loses its assigned id and leaves its group and the
    /// registry, and its data is reset and returned to the pool. An unknown id is only logged.
    /// </summary>
    public void RemoveManualView(NetworkViewID view, GameObject fullObject)
    {
        NetworkViewData data;
        if (!_viewData.TryGetValue(view, out data))
        {
            Debug.Log("Failed to remove manual view " + fullObject.name);
            Logger.AddLogRow(view, "Failed to remove manual view ", fullObject.name);
            return;
        }

        Logger.AddLogRow(view, "Removed manual view ", fullObject);
        data.NetworkView.SetUnassignedViewID();
        NetworkGroupData groupData = GetNetworkGroup(data.GroupId);
        groupData.Views.Remove(data);
        _viewData.Remove(view);
        data.Reset();
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(data);
    }

    /// <summary>
    /// Sets up the information required for the pre-instantiation rpc.
    /// </summary>
    public void SetupInstanceRPCs(NetworkViewData data, ushort prefabId, Vector3 position, Quaternion rotation, int initialData, bool writeOwner)
    {
        // Runs before the local instance exists and builds the creation and destruction payloads
        // once, so they can later be sent to any number of players without being rebuilt.
        data.ManuallyManaged = false;
        BitStreamPooled bytes = BitStreamPool.GetStream(true, 3);
        // The initial values are also kept on the data because AddPlayerToGroup writes them into
        // BINS instead of reusing this stream.
        data.InitialPosition = position;
        data.InitialRotation = rotation;
        data.InitialData = initialData;
        data.PrefabId = prefabId;
        // The payload order is view id, prefab id, position, rotation and initial data, which
        // matches the parameter order of INS and OINS.
        bytes.Stream.WriteNetworkViewID(data.ViewID);
        bytes.Stream.WriteUInt16(prefabId);
        bytes.Stream.WriteVector3(position);
        bytes.Stream.WriteQuaternion(rotation);
        bytes.Stream.WriteInt32(initialData);

        data.CreationRPC = new BufferedRPCConfig
        {
            IsReliable = true,
            RPCName = "INS",
            Stream = bytes
        };

        // OINS shares the stream built for INS and differs only in RPC name, so the owning client
        // builds from the Owner pool instead of the Proxy pool. writeOwner is false for
        // server-owned views.
        if (writeOwner)
        {
            data.OwnerCreationRPC = new BufferedRPCConfig
            {
                IsReliable = true,
                RPCName = "OINS",
                Stream = bytes
            };
        }

        // pre-construct the destruction rpc
        bytes = BitStreamPool.GetStream(true, 4);
        // The destruction payload holds only the view id, which is all DES takes.
        bytes.Stream.WriteNetworkViewID(data.ViewID);

        data.DestructionRPC = new BufferedRPCConfig
        {
            IsReliable = true,
            RPCName = "DES",
            Stream = bytes
        };
    }

    /// <summary>
    /// Adds or changes the specified view to the specified group. This will send required information to add to the group
    /// </summary>
    public void SetObjectGroup(NetworkView view, int groupId)
    {
        // The indexer throws for an unregistered view; NetInstantiate and SetupManualView both
        // register the view before calling this.
        NetworkViewData data = _viewData[view.viewID];

        // Assigning the group the view already has sends nothing.
        if (data.GroupId == groupId)
        {
            return;
        }

        // optimisation: we grab a local copy of the players not in the new group and take them out, so
        // later we just have the ones in the new group who aren't in the old group and can send these.
        List<NetworkPlayer> playersNotInGroup = _tempPlayerList;
        // Example: old subscribers {A, B}, new subscribers {B, C}. The list starts as {A, B}. B is
        // found in the new group and removed from the list, C is not in it and gets a spawn, and A
        // is left at the end and gets a destroy.
        playersNotInGroup.Clear();

        // If this view is already in a group, remove it from the group first.
        if (data.GroupId != -1)
        {
            Logger.AddLogRow(data.ViewID, "object changing group from ", data.GroupId);
            NetworkGroupData oldGroup = GetNetworkGroup(data.GroupId);

            // Compare them to see which ones need instantiation destroyed and which ones need an instantiation sent
            for (int i = 0; i < oldGroup.SubscribedPlayers.Count; i++)
            {
                playersNotInGroup.Add(oldGroup.SubscribedPlayers[i]);
            }

            // Partial subscribers may still have this view waiting in their deferred set; for
            // them, dropping that entry is enough because they never received the object. Only
            // those who did receive it join the destroy list.
            for (int i = 0; i < oldGroup.PartiallySubscribedPlayers.Count; i++)
            {
                NetworkPlayer player = oldGroup.PartiallySubscribedPlayers[i];
                int prevCount = oldGroup.PartiallySubscribedPlayers.Count;
                // RemoveDeferredSpawn can empty the player's deferred set and call
                // UpgradePlayerSubscription, which moves the player out of this same
                // PartiallySubscribedPlayers list; the count comparison detects that shrink.
                if (!RemoveDeferredSpawn(player, data))
                {
                    playersNotInGroup.Add(player);
                }
                else if (prevCount != oldGroup.PartiallySubscribedPlayers.Count)
                {
                    // decrement i by 1 because we were actually iterating in a collection that just got changed
                    i--;
                }
            }

            oldGroup.Views.Remove(data);
        }

        // Created on demand if this id has not been used yet.
        NetworkGroupData newGroup = GetNetworkGroup(groupId);

        // find the intersection and remove them from the take out list
        List<NetworkPlayer> players = newGroup.SubscribedPlayers;
        for (int i = 0; i < players.Count; i++)
        {
            NetworkPlayer player = players[i];

            // Players found in both groups already have the object, so they are removed from the
            // destroy list instead of being sent anything.
            if (!playersNotInGroup.Contains(player))
            {
                // this is actually an error state of sorts - the client should already have this view
                if (data.NetworkView.owner == player)
                {
                    continue;
                }

                Logger.AddLogRow(data.ViewID, "object changing group sending to ", player);
                // SpawnOnClient tears a disconnected player down, which takes them out of this
                // list, so i steps back to keep the next player from being skipped.
                int prevCount = players.Count;
                this.SpawnOnClient(data, player);
                if (prevCount != players.Count)
                {
                    i--;
                }
            }
            else
            {
                playersNotInGroup.Remove(player);
            }
        }

        // Partial subscribers of the new group are sent the object immediately rather than through
        // their deferred set.
        players = newGroup.PartiallySubscribedPlayers;
        for (int i = 0; i < players.Count; i++)
        {
            NetworkPlayer player = players[i];

            if (!playersNotInGroup.Contains(player))
            {
                if (data.NetworkView.owner == player)
                {
                    continue;
                }
                Logger.AddLogRow(data.ViewID, "object changing group partial sub sending to ", player);
                // As above, a torn down player leaves this list.
                int prevCount = players.Count;
                this.SpawnOnClient(data, player);
                if (prevCount != players.Count)
                {
                    i--;
                }
            }
            else
            {
                playersNotInGroup.Remove(player);
            }
        }

        // the rest take out in the old group, so destroy them
        for (int i = 0; i < playersNotInGroup.Count; i++)
        {
            // Anyone left in the list was only in the old group.
            NetworkPlayer player = playersNotInGroup[i];
            // The owner keeps its own object whatever its groups are, so it is never sent a
            // destroy here.
            if (data.NetworkView.owner == player)
            {
                continue;
            }
            Logger.AddLogRow(data.ViewID, "object changing removing from ", player);
            this.DestroyOnClient(data, player);
        }

        Logger.AddLogRow(data.ViewID, "object changing group to ", groupId);
        newGroup.Views.Add(data);
        // GroupId is updated only at the end; NetDestroy, RemoveManualView and GetObjectGroup use
        // it to find the view's group.
        data.GroupId = groupId;
    }

    /// <summary>
    /// RPC for client instantiation for non-owning clients, this instantiates the route object on the client
    /// </summary>
    [uLink.RPC]
    public void INS(NetworkViewID viewId, ushort prefabId, Vector3 position, Quaternion rotation, int initialData, NetworkMessageInfo info)
    {
        // Prevent objects created on server being spawned on clients, in the case that it is server + 1 client
        if (Network.isServer)
        {
            return;
        }

        // Non-owning clients build from the Proxy pool with the server as owner; an unknown prefab
        // id is logged and ignored.
        NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefabId);
        if (config == null)
        {
            Logger.AddLogRow(viewId, "Instantiate but Blank config for ", (int)prefabId);
            return;
        }

        Logger.AddLogRow(viewId, "Instantiate for ", config.Server.Prefab.name);
        InstantiateClient(viewId, config.Proxy, NetworkPlayer.server, position, rotation, initialData, info);
    }

    /// <summary>
    /// RPC for client instantiation for the owning client, this instantiates the owned object on the client
    /// </summary>
    [uLink.RPC]
    public void OINS(NetworkViewID viewId, ushort prefabId, Vector3 position, Quaternion rotation, int initialData, NetworkMessageInfo info)
    {
        // Same server guard and lookup as INS, but the object comes from the Owner pool and is
        // owned by the local player.
        if (Network.isServer)
        {
            return;
        }
        NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefabId);
        if (config == null)
        {
            Logger.AddLogRow(viewId, "Instantiate but Blank config for owner ", (int)prefabId);
            return;
        }
        Logger.AddLogRow(viewId, "Owner Instantiate for ", config.Server.Prefab.name);
        InstantiateClient(viewId, config.Owner, Network.player, position, rotation, initialData, info);
    }

    /// <summary>
    /// Shared by INS, OINS and BINS: it registers a freshly pooled client instance under the view
    /// id sent by the server.
    /// </summary>
    void InstantiateClient(
        NetworkViewID viewId,
        PooledNetworkObjectConfig prefabPool,
        NetworkPlayer owner,
        Vector3 position,
        Quaternion rotation,
        int initialData,
        NetworkMessageInfo info
        )
    {
        // Because we are sometimes spawning objects into the world early, we need to make sure that any objects that need to be destroyed after being spawned during
        // the initial loading spawn of level-specific objects are not actually destroyed (see deferred spawn)
        bool wasDestroyed = _deferredDestroyBuffer.Remove(viewId.subID);
        // A BDES that arrived earlier for this subID is applied now, destroying the old object, so
        // the buffered destroy acts on that object rather than on the one being created.
        if (wasDestroyed)
        {
            DES(viewId);
        }
        // A duplicate id is only logged; the new data replaces the old entry below.
        if (_viewData.ContainsKey(viewId))
        {
            Debug.LogError("Network view already in map, overriding. Old: " + _viewData[viewId].NetworkView.gameObject.name + " new " + prefabPool.Prefab.name);
        }
        NetworkViewData data = Singleton<ClassInstancePool>.Instance.GetNewInstance<NetworkViewData>();
        data.BufferedRPCs.Clear();
        data.ViewID = viewId;
        data.GroupId = -1;
        data.NetworkView = LocalInstantiate(prefabPool, owner, viewId, position, rotation, initialData);
        _viewData[data.ViewID] = data;
        data.NetworkView.SendMessage("OnNetInstantiate", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// destroys a view, and notifies clients of the destroyal
    /// </summary>
    public void NetDestroy(NetworkView view)
    {
        // Only the server tracks groups and subscribers, so a client call is refused; views that
        // are not registered are ignored silently.
        if (Network.isClient)
        {
            Debug.LogError("Must destroy objects from the server");
            return;
        }

        NetworkViewData data;
        if (!_viewData.TryGetValue(view.viewID, out data))
        {
            return;
        }

        NetworkGroupData group = GetNetworkGroup(data.GroupId);

        // Destroy on any subscribed clients including owner, and also partial
        group.Views.Remove(data);
        List<NetworkPlayer> playersInGroup = group.SubscribedPlayers;
        // DestroyOnClient skips disconnected players. For partial subscribers whose spawn is still
        // deferred, it drops the deferred entry instead of sending DES.
        for (int i = 0; i < playersInGroup.Count; i++)
        {
            NetworkPlayer player = playersInGroup[i];
            if (data.NetworkView.owner == player)
            {
                continue;
            }
            this.DestroyOnClient(data, player);
        }
        playersInGroup = group.PartiallySubscribedPlayers;
        for (int i = 0; i < playersInGroup.Count; i++)
        {
            NetworkPlayer player = playersInGroup[i];
            if (data.NetworkView.owner == player)
            {
                continue;
            }
            this.DestroyOnClient(data, player);
        }
        // Inform owner that it needs to destroy it again
        if (!view.isMine)
        {
            // The owner is skipped in the group loops above, so a client owner gets its DES here,
            // and the view leaves _ownedViews. FinalDestroyPlayerObjects depends on this removal
            // when it steps its index back.
            this.DestroyOnClient(data, view.owner);
            _ownedViews.Remove(data);
        }

        // Destroy on its own client
        _viewData.Remove(view.viewID);
        // The id is recycled and the object returned to NetworkObjectPool before Reset, while
        // data.ViewID still holds the id.
        ReturnViewId(data.ViewID);
        DestroyInternal(view);
        data.Reset();

        // return this object to the pool
        Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit(data);
    }

    [uLink.RPC]
    public void DES(NetworkViewID viewId)
    {
        // Destroy messages only act on clients; the server destroys through NetDestroy.
        if (Network.isServer)
        {
            return;
        }

        NetworkViewData data;
        if (!_viewData.TryGetValue(viewId, out data))
        {
            Debug.LogError("Got destroy message but no view found " + viewId.subID);
            return;
        }

        _viewData.Remove(viewId);

        this.DestroyInternal(data.NetworkView);

        Singleton<ClassInstancePool>.Instance.ReleaseInstance(data);
    }

    /// <summary>
    /// Actually destroys an object once all clients have been notified of its destruction
    /// </summary>
    void DestroyInternal(NetworkView view)
    {
        // All local destruction, on server or client, ends here by returning the view to
        // NetworkObjectPool.
        Singleton<NetworkObjectPool>.Instance.DestroyInstance(view);
    }

    /// <summary>
    /// Requires InitPlayer to have created the player's deferred-spawn, partial and group-list
    /// entries, which are indexed directly below. Disconnected players and repeat subscriptions are
    /// ignored.
    /// </summary>
    public void AddPlayerToGroup(NetworkPlayer player, int groupId)
    {
        if (!player.isConnected)
        {
            return;
        }
        NetworkGroupData group = GetNetworkGroup(groupId);
        if (group.SubscribedPlayers.Contains(player) || group.PartiallySubscribedPlayers.Contains(player))
        {
            Debug.LogError("Player already subscribed to group " + groupId);
            return;
        }
        List<NetworkViewData> views = group.Views;

        // Send the spawn RPC to the client
        BitStreamPooled lease = this.BitStreamPool.GetFrameLease();
        // The first pass counts the instant-spawn views the player must receive, because BINS
        // begins with that count as an Int16 before the entries.
        int instantCount = 0;
        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (data.NetworkView.owner == player || data.ManuallyManaged || !data.RequiresInstantSpawn)
            {
                continue;
            }
            instantCount++;
        }

        lease.Stream.WriteInt16((short)instantCount);
        // Entries are written in two passes: server-owned views first, then views owned by other
        // clients. The player's own views are left out because it already has them. Each entry is
        // subID, prefab id, initial position, rotation and initial data, the layout BINS reads.
        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (!data.NetworkView.owner.isServer || data.ManuallyManaged || !data.RequiresInstantSpawn)
            {
                continue;
            }
            lease.Stream.WriteInt32(data.ViewID.subID);
            lease.Stream.WriteUInt16(data.PrefabId);
            lease.Stream.WriteVector3(data.InitialPosition);
            lease.Stream.WriteQuaternion(data.InitialRotation);
            lease.Stream.WriteInt32(data.InitialData);
            Logger.AddLogRow(data.ViewID, "Adding player to group, creating using bulk create ", player);
        }

        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (data.NetworkView.owner.isServer || data.ManuallyManaged || !data.RequiresInstantSpawn)
            {
                continue;
            }
            if (data.NetworkView.owner == player)
            {
                continue;
            }
            lease.Stream.WriteInt32(data.ViewID.subID);
            lease.Stream.WriteUInt16(data.PrefabId);
            lease.Stream.WriteVector3(data.InitialPosition);
            lease.Stream.WriteQuaternion(data.InitialRotation);
            lease.Stream.WriteInt32(data.InitialData);
            Logger.AddLogRow(data.ViewID, "Adding player to group, creating using bulk create ", player);
        }
        // One bulk message creates every instant view; their buffered RPCs follow in the loop
        // below, once the objects exist on the client.
        networkView.RPC("BINS", player, lease.ArgsBuffer);

        // Send all RPCs that have been issued to that object
        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (data.NetworkView.owner == player || data.ManuallyManaged || !data.RequiresInstantSpawn)
            {
                continue;
            }
            Logger.AddLogRow(data.ViewID, "Sending buffered RPCs ", data.BufferedRPCs.Count);
            for (int j = 0; j < data.BufferedRPCs.Count; j++)
            {
                BufferedRPCConfig config = data.BufferedRPCs[j];
                Logger.AddLogRow(data.ViewID, " - ", config.RPCName);
                // A failing RPC is logged, and the remaining buffered RPCs are still sent.
                try
                {
                    data.NetworkView.RPC(config.RPCName, player, config.Stream.ArgsBuffer);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    Debug.LogError("View in viewData is out of range for some reason, viewId: " + data.ViewID.subID + "  -  " + data.NetworkView.viewID.subID + " groupid " + data.GroupId);
                    Debug.LogError("Was spawning " + data.NetworkView.gameObject.name);
                }
            }
        }

        // Non-instant views are queued in the player's deferred set rather than sent, and
        // ProcessDeferred later spawns them one at a time through SpawnOnClient.
        HashSet<NetworkViewData> deferredSpawns = _playerDeferredSpawns[player];
        bool hasInstances = false;
        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (data.NetworkView.owner == player || data.ManuallyManaged || data.RequiresInstantSpawn)
            {
                continue;
            }
            Logger.AddLogRow(data.ViewID, "Adding deferred create ", player);
            deferredSpawns.Add(data);
            hasInstances = true;
        }

        // Example: a group with two instant views and three deferred ones sends a BINS of two and
        // marks the player partial, while a group with only instant views makes the player fully
        // subscribed at once. A partial player is upgraded when its deferred set empties.
        if (hasInstances)
        {
            _partialSubscriptions[player].Add(groupId);
            group.PartiallySubscribedPlayers.Add(player);
        }
        else
        {
            group.SubscribedPlayers.Add(player);
        }

        // The group is recorded in the player's list in both cases; BeginDestroyPlayerObjects
        // walks this list to unsubscribe.
        _playerGroupSubscriptions[player].Add(groupId);
    }

    [uLink.RPC]
    public void BINS(BitStream stream, NetworkMessageInfo info)
    {
        // Client side of the bulk create. Each entry rebuilds a server-owned view id from its
        // subID and spawns a proxy. An entry with an unknown prefab id is skipped only after all
        // its fields are read, so later entries stay aligned in the stream.
        if (Network.isServer)
        {
            return;
        }
        short numInstances = stream.ReadInt16();

        for (int i = 0; i < numInstances; i++)
        {
            NetworkViewID viewId = new NetworkViewID(stream.ReadInt32(), NetworkPlayer.server);
            ushort prefabId = stream.ReadUInt16();
            Vector3 position = stream.ReadVector3();
            Quaternion rotation = stream.ReadQuaternion();
            int initialData = stream.ReadInt32();

            NetworkInstantiateConfigInternal config = Singleton<NetworkObjectPool>.Instance.GetPrefabConfig(prefabId);
            if (config == null)
            {
                continue;
            }
            InstantiateClient(viewId, config.Proxy, NetworkPlayer.server, position, rotation, initialData, info);
        }
    }

    /// <summary>
    /// An unknown membership is only logged. For a disconnected player no message is sent, but the
    /// membership records are still cleared.
    /// </summary>
    public void RemovePlayerFromGroup(NetworkPlayer player, int groupId)
    {
        NetworkGroupData group = GetNetworkGroup(groupId);
        if (!group.SubscribedPlayers.Contains(player) && !group.PartiallySubscribedPlayers.Contains(player))
        {
            Debug.Log("Player wasn't in group " + groupId);
            return;
        }
        List<NetworkViewData> views = group.Views;

        BitStreamPooled lease = this.BitStreamPool.GetFrameLease();
        // Counts only the views the client actually holds: not its own, not manual, and not still
        // waiting in its deferred set, since those were never sent.
        int destroyCount = 0;
        HashSet<NetworkViewData> deferredSpawns = _playerDeferredSpawns[player];
        for (int i = 0; i < views.Count; i++)
        {
            NetworkViewData data = views[i];
            if (data.NetworkView.owner == player)
            {
                continue;
            }
            if (data.ManuallyManaged)
            {
                continue;
            }
            if (deferredSpawns.Contains(data))
            {
                continue;
            }
            destroyCount++;
        }
        // Only connected players get the bulk destroy, written as an Int16 count followed by each
        // subID.
        if (player.isConnected)
        {
            lease.Stream.WriteInt16((short)destroyCount);
            for (int i = 0; i < views.Count; i++)
            {
                NetworkViewData data = views[i];
                if (data.NetworkView.owner == player)
                {
                    continue;
                }
                if (data.ManuallyManaged)
                {
                    continue;
                }
                // Views still deferred are dropped from the set instead of being written, which
                // matches the count above. If that empties the set, UpgradePlayerSubscription
                // moves the player into this group's SubscribedPlayers, which the removals after
                // the loop undo.
                if (RemoveDeferredSpawn(player, data))
                {
                    continue;
                }
                lease.Stream.WriteInt32(views[i].ViewID.subID);
                Logger.AddLogRow(views[i].ViewID, "Writing to bulk destroy for remove from group", player);
            }
            networkView.RPC("BDES", player, lease.ArgsBuffer);
        }

        // The player may be in either list, so it is removed from both.
        group.SubscribedPlayers.Remove(player);
        if (group.PartiallySubscribedPlayers.Remove(player))
        {
            _partialSubscriptions[player].Remove(groupId);
        }

        _partialSubscriptions[player].Remove(groupId);
        _playerGroupSubscriptions[player].Remove(groupId);
    }

    [uLink.RPC]
    public void BDES(BitStream stream, NetworkMessageInfo info)
    {
        if (Network.isServer)
        {
            return;
        }
        short num = stream.ReadInt16();
        for (int i = 0; i < num; i++)
        {
            int viewId = stream.ReadInt32();
            Logger.AddLogRow(viewId, "Adding to destroy buffer");
            _deferredDestroyBuffer.Add(viewId);
        }
    }

    /// <summary>
    /// Sends one view's creation message and its buffered RPCs to one player.
    /// </summary>
    void SpawnOnClient(NetworkViewData data, NetworkPlayer player)
    {
        // manual objects don't spawn or destroy like this
        if (data.ManuallyManaged)
        {
            return;
        }
        // A disconnected player is torn down completely, which removes it from every group's
        // player lists and from _playerDeferredSpawns. Callers that iterate those collections
        // check for the shrink.
        if (!player.isConnected)
        {
            Debug.Log("Trying to spawn object on disconnected player: " + data.NetworkView.gameObject.name + " " + data.GroupId);
            BeginDestroyPlayerObjects(player);
            FinalDestroyPlayerObjects(player);
            return;
        }

        Logger.AddLogRow(data.ViewID, "SpawnOnClient", player);
        // The prebuilt creation payload goes first, so the object exists before its buffered RPCs
        // are replayed in registration order.
        RPCC(data.CreationRPC, player);

        // Send all RPCs that have been issued to that object
        for (int i = 0; i < data.BufferedRPCs.Count; i++)
        {
            BufferedRPCConfig config = data.BufferedRPCs[i];
            try
            {
                data.NetworkView.RPC(config.RPCName, player, config.Stream.ArgsBuffer);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                Debug.LogError("View in viewData is out of range for some reason, viewId: " + data.ViewID.subID + "  -  " + data.NetworkView.viewID.subID + " groupid " + data.GroupId);
                Debug.LogError("Was spawning " + data.NetworkView.gameObject.name);
            }
        }
    }

    /// <summary>
    /// Sends the prebuilt DES payload to one player.
    /// </summary>
    void DestroyOnClient(NetworkViewData data, NetworkPlayer player)
    {
        // manual objects don't instantiate like this so don't need destroying.
        if (data.ManuallyManaged || !player.isConnected)
        {
            return;
        }

        Logger.AddLogRow(data.ViewID, "DestroyOnClient", player);
        // A pending deferred spawn means the client never got the object, so removing it from the
        // set is enough.
        if (RemoveDeferredSpawn(player, data))
        {
            // error state - if the player was deferred they should not have gotten the item in the sync group
            // message already
            return;
        }

        // send the pre-constructed destruction rpc
        RPCC(data.DestructionRPC, player);
    }

    /// <summary>
    /// Returns true when the view was waiting in the player's deferred set and has now been
    /// removed. Emptying the set upgrades the player in every group it was partially subscribed to.
    /// The indexer throws if InitPlayer was never called for the player.
    /// </summary>
    bool RemoveDeferredSpawn(NetworkPlayer player, NetworkViewData data)
    {
        HashSet<NetworkViewData> deferred = _playerDeferredSpawns[player];
        if (deferred.Remove(data))
        {
            Logger.AddLogRow(data.ViewID, "Removed deferred spawn", player);
            if (deferred.Count == 0)
            {
                UpgradePlayerSubscription(player);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Groups are created lazily from ClassInstancePool, and their lists are cleared because a
    /// pooled instance can hold entries from earlier use.
    /// </summary>
    NetworkGroupData GetNetworkGroup(int groupId)
    {
        NetworkGroupData group;
        if (!_networkGroups.TryGetValue(groupId, out group))
        {
            group = Singleton<ClassInstancePool>.Instance.GetNewInstance<NetworkGroupData>();
            group.SubscribedPlayers.Clear();
            group.PartiallySubscribedPlayers.Clear();
            group.Views.Clear();
            group.GroupId = groupId;
            _networkGroups[groupId] = group;
        }
        return group;
    }

    /// <summary>
    /// Creates an object from the prefab and network setup info
    /// </summary>
    NetworkView LocalInstantiate(PooledNetworkObjectConfig config, NetworkPlayer owner, NetworkViewID view, Vector3 position, Quaternion rotation, int initialData)
    {
        // The prefab name fills all three name arguments, and the initial data travels in a pooled
        // stream as the instantiation payload.
        string name = config.Prefab.name;

        BitStreamPooled lease = BitStreamPool.GetStream(true, 5);
        lease.Stream.WriteInt32(initialData);
        NetworkInstantiateArgs args = new NetworkInstantiateArgs(
            position,
            rotation,
            view,
            owner,
            0,
            name,
            name,
            name,
            null,
            null,
            0,
            false,
            lease.Stream
            );

        return Singleton<NetworkObjectPool>.Instance.CreateInstance(config, args);
    }

    public void Update()
    {
        // Called once per frame, the same call Reset makes.
        BitStreamPool.EndFrame();
    }

    /// <summary>
    /// Moves the player from partial to full subscription in each group recorded in
    /// _partialSubscriptions, then empties that record. One deferred set covers all of a player's
    /// groups, so every partial group is upgraded together once the set drains.
    /// </summary>
    void UpgradePlayerSubscription(NetworkPlayer player)
    {
        List<int> partialSubs = _partialSubscriptions[player];
        for (int i = 0; i < partialSubs.Count; i++)
        {
            NetworkGroupData data = _networkGroups[partialSubs[i]];
            if (!data.PartiallySubscribedPlayers.Remove(player))
            {
                Debug.LogError("Player wasn't partially subscribed like expected");
                Debug.LogError("Subscription of fully subscribed = " + data.SubscribedPlayers.Contains(player));
            }
            data.SubscribedPlayers.Add(player);
        }
        partialSubs.Clear();
    }


    /// <summary>
    /// convenience method for instantiating an object (useful if prefab pools are defined through the inspector)
    /// </summary>
    public GameObject NetInstantiate(string prefabName, Vector3 position, Quaternion rotation, int initialData)
    {
        // Shorthand for a server-owned instance.
        return NetInstantiate(NetworkPlayer.server, prefabName, position, rotation, initialData);
    }

    /// <summary>
    /// Requests the server to spawn the given prefab spawned in the world. Used for debugging.
    /// </summary>
    public void SpawnPrefabClient(string prefabName)
    {
        WorldItemInteractClient interact = GameManager.Instance.FocusedPlayer.GetComponent<WorldItemInteractClient>();
        // The spawn point is four units along the focused player's look direction from its
        // position.
        Vector3 position = interact.transform.position + interact.LookDirection * 4;
        // Runs on a client; SpawnPrefabServer does the actual spawn after an admin check.
        RPC("SpawnPrefabServer", RPCMode.Server, prefabName, position);
    }

    [uLink.RPC]
    public void SpawnPrefabServer(string prefabName, Vector3 position, NetworkMessageInfo info)
    {
        // Senders without admin rights are ignored without a reply.
        if (!GameManager.Instance.GetIdentity(info.sender).IsAdmin)
        {
            return;
        }
        // The scene time is passed as the initial data.
        GameObject spawned = NetworkManager.Instance.NetInstantiate(prefabName, position, Quaternion.identity, GameManager.GetSceneTime());
        if (spawned == null)
        {
            Debug.LogError("Failed to instantiate prefab " + prefabName);
            return;
        }

        // Physics objects are moved through their Rigidbody, all others through the transform.
        Rigidbody rigidbody = spawned.GetComponent<Rigidbody>();
        if (rigidbody != null)
        {
            rigidbody.position = position;
        }
        else
        {
            spawned.transform.position = position;
        }
    }

    /// <summary>
    /// Returns null with isInstantSpawn false for an unregistered view; otherwise returns the
    /// view's group, created on demand if needed.
    /// </summary>
    public NetworkGroupData GetNetworkGroupData(NetworkView view, out bool isInstantSpawn)
    {
        NetworkViewData data;
        if (!_viewData.TryGetValue(view.viewID, out data))
        {
            Debug.Log("Error getting group of object " + view.viewID.subID);
            isInstantSpawn = false;
            return null;
        }
        isInstantSpawn = data.RequiresInstantSpawn;
        return GetNetworkGroup(data.GroupId);
    }

    /// <summary>
    /// Buffered RPCs are replayed to each player that later receives the view, through
    /// SpawnOnClient or AddPlayerToGroup.
    /// </summary>
    public void RegisterBufferedRPC(
        NetworkView view,
        string rpcName,
        bool isReliable,
        BitStreamPooled stream)
    {
        BufferedRPCConfig config = new BufferedRPCConfig
        {
            RPCName = rpcName,
            IsReliable = isReliable,
            Stream = stream
        };

        NetworkViewData data;
        // An unregistered view is only logged, and the stream gets no reference.
        if (!_viewData.TryGetValue(view.viewID, out data))
        {
            Debug.Log("Error getting group of object for buffered RPC");
            return;
        }

        // The added reference keeps the stream out of the pool while it is buffered.
        // RemoveRPCsByName and RemoveAllRPCs drop it and release the stream once no reference
        // remains.
        stream.AddReference();
        data.BufferedRPCs.Add(config);
    }

    public int GetObjectGroup(NetworkView view)
    {
        NetworkViewData data = _viewData[view.viewID];
        if (data == null)
        {
            Debug.LogError("No view data found");
            return 2;
        }
        // Returns -1 while the view has no group.
        return data.GroupId;
    }

    public void InitPlayer(NetworkPlayer player)
    {
        // A player seen before is torn down first, so the dictionary Add below does not meet a
        // duplicate key.
        if (_playerGroupSubscriptions.ContainsKey(player))
        {
            Debug.Log("Initialising player but it already exists ");
            BeginDestroyPlayerObjects(player);
            FinalDestroyPlayerObjects(player);
        }
        // The three pooled containers have to exist before AddPlayerToGroup, which indexes them;
        // every player then starts subscribed to group 0.
        List<int> subscriptions = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<int>>();
        subscriptions.Clear();
        _playerGroupSubscriptions[player] = subscriptions;

        HashSet<NetworkViewData> deferredSpawns = Singleton<ClassInstancePool>.Instance.GetNewInstance<HashSet<NetworkViewData>>();
        deferredSpawns.Clear();
        _playerDeferredSpawns[player] = deferredSpawns;

        List<int> partialSubs = Singleton<ClassInstancePool>.Instance.GetNewInstance<List<int>>();
        partialSubs.Clear();
        _partialSubscriptions.Add(player, partialSubs);

        AddPlayerToGroup(player, 0);
    }

    public void BeginDestroyPlayerObjects(NetworkPlayer player)
    {
        // Leaves every group, sending bulk destroys while the player is still connected, then
        // releases the player's pooled containers and removes its entries.
        // FinalDestroyPlayerObjects handles the views the player owns.
        List<int> groups = _playerGroupSubscriptions[player];
        // Walks the list from its end: RemovePlayerFromGroup takes the group id out of this same list
        // (it is the player's entry in _playerGroupSubscriptions), except for a group that no longer
        // lists the player (DestroyAll clears subscribers), which it leaves for the Clear below.
        for (int i = groups.Count - 1; i >= 0; i--)
        {
            RemovePlayerFromGroup(player, groups[i]);
        }
        groups.Clear();
        _playerDeferredSpawns[player].Clear();
        Singleton<ClassInstancePool>.Instance.ReleaseInstance(_playerDeferredSpawns[player]);
        _playerDeferredSpawns.Remove(player);

        Singleton<ClassInstancePool>.Instance.ReleaseInstance(_partialSubscriptions[player]);
        _partialSubscriptions.Remove(player);

        Singleton<ClassInstancePool>.Instance.ReleaseInstance(groups);
        _playerGroupSubscriptions.Remove(player);
    }

    /// <summary>
    /// after all players have been instructed to destroy their objects, this function actually destroys the routing
    /// object that manages the connection.
    /// </summary>
    public void FinalDestroyPlayerObjects(NetworkPlayer player)
    {
        // Destroys every view this player owns. NetDestroy removes a client-owned view from
        // _ownedViews, so the index steps back to visit the element that moved into its slot.
        for (int i = 0; i < _ownedViews.Count; i++)
        {
            if (player == _ownedViews[i].NetworkView.owner)
            {
                NetDestroy(_ownedViews[i].NetworkView);
                i--;
            }
        }
    }

    public void RemoveRPCsByName(NetworkView view, string rpcName)
    {
        NetworkViewData data = _viewData[view.viewID];
        // Example: buffered [A, B, A] with rpcName A. Index 0 is removed and i steps back, B is
        // kept, then the second A, now at index 1, is removed, leaving [B].
        for (int i = 0; i < data.BufferedRPCs.Count; i++)
        {
            BufferedRPCConfig config = data.BufferedRPCs[i];
            if (config.RPCName == rpcName)
            {
                // A shared stream returns to the pool only when its last holder lets go of it.
                config.Stream.RemoveReference();
                if (!config.Stream.HasReference())
                {
                    BitStreamPool.Release(config.Stream);
                }
                config.Stream = null;
                data.BufferedRPCs.RemoveAt(i);
                i--;
            }
        }
    }

    public void RemoveAllRPCs(NetworkView view)
    {
        NetworkViewData data = _viewData[view.viewID];
        // Same reference handling as RemoveRPCsByName for every entry, with the whole list cleared
        // at the end instead of entry by entry.
        for (int i = 0; i < data.BufferedRPCs.Count; i++)
        {
            BufferedRPCConfig config = data.BufferedRPCs[i];
            config.Stream.RemoveReference();
            if (!config.Stream.HasReference())
            {
                BitStreamPool.Release(config.Stream);
            }
            config.Stream = null;
        }
        data.BufferedRPCs.Clear();
    }

    public void DestroyAll()
    {
        // Logging is switched off for the sweep, and the earlier setting is restored afterwards.
        bool enabled = Logger.Enabled;
        Logger.Enabled = false;

        // A snapshot is needed because NetDestroy and DES remove entries from _viewData while the
        // loop runs.
        var list = _viewData.Values.ToList();

        if (Network.isServer)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].ManuallyManaged)
                {
                    continue;
                }
                // Clearing the group's full subscribers first stops NetDestroy from sending each
                // of them a DES; a client owner still gets one through NetDestroy's isMine check.
                GetNetworkGroup(list[i].GroupId).SubscribedPlayers.Clear();
                NetDestroy(list[i].NetworkView);
            }
        }
        else
        {
            for (int i = 0; i < list.Count; i++)
            {
                NetworkViewData data = list[i];
                // On a client, views that are missing, inactive in the hierarchy or manual are
                // left in place.
                if (data.NetworkView == null || !data.NetworkView.gameObject.activeInHierarchy || data.ManuallyManaged)
                {
                    continue;
                }
                DES(data.ViewID);
            }
        }

        Logger.Enabled = enabled;
    }

    /// <summary>
    /// allocates an unused network id for an object. This is the network id for the root network view only, and children are allocated consecutive ids.
    /// </summary>
    /// <returns>A network id not used in the simulation</returns>
    public NetworkViewID AllocateNetworkViewId()
    {
        NetworkViewID nId;
        // Example: after Reset with nothing recycled, the first call mints subID 11. Every id
        // belongs to the server.
        if (_recycledViews.Count != 0)
        {
            nId = _recycledViews.Dequeue();
        }
        else
        {
            nId = new NetworkViewID(++_nextViewId, NetworkPlayer.server);
        }
        return nId;
    }

    public void ReturnViewId(NetworkViewID networkViewID)
    {
        // add 50 unused view ids to the pool
        if (_recycledViews.Count == 0)
        {
            for (int i = 0; i < 50; i++)
            {
                NetworkViewID nextViewId = new NetworkViewID(++_nextViewId, NetworkPlayer.server);
                _recycledViews.Enqueue(nextViewId);
            }
        }

        _recycledViews.Enqueue(networkViewID);
    }

    public NetworkView FindView(NetworkViewID viewId)
    {
        NetworkViewData viewData;
        if (!_viewData.TryGetValue(viewId, out viewData))
        {
            // Returns null for an id that is not registered.
            return null;
        }
        return viewData.NetworkView;
    }

    public IEnumerator ProcessDeferred()
    {
        // Started by Reset and runs until stopped. Each pass destroys at most one buffered id and
        // gives each player with pending spawns one deferred spawn, stopping early once more than
        // 10 have been sent. It then waits SlowUpdateConst.WaitOneTenth.
        while (true)
        {
            try
            {
                if (_deferredDestroyBuffer.Count > 0)
                {
                    // Takes whichever id the set enumerates first, since a HashSet has no defined
                    // order.
                    HashSet<int>.Enumerator itr = _deferredDestroyBuffer.GetEnumerator();
                    itr.MoveNext();
                    _deferredDestroyBuffer.Remove(itr.Current);
                    Logger.AddLogRow(itr.Current, "Deferred destroy");
                    DES(new NetworkViewID(itr.Current, NetworkPlayer.server));
                }

                var deferredSpawns = _playerDeferredSpawns.GetEnumerator();
                int spawnCount = 0;
                while (deferredSpawns.MoveNext())
                {
                    NetworkPlayer player = deferredSpawns.Current.Key;
                    HashSet<NetworkViewData> list = deferredSpawns.Current.Value;
                    if (deferredSpawns.Current.Value.Count == 0)
                    {
                        continue;
                    }

                    // Only the first enumerated view is spawned per player per pass, which spreads
                    // large groups across many passes.
                    var innerItr = list.GetEnumerator();
                    if (innerItr.MoveNext() && innerItr.Current != null)
                    {
                        NetworkViewData toSpawn = innerItr.Current;
                        Logger.LogDeferredSpawn(toSpawn.NetworkView.viewID, player);
                        SpawnOnClient(toSpawn, player);
                        // SpawnOnClient tears a disconnected player down, which takes them out of
                        // _playerDeferredSpawns while it is enumerated, so the pass ends here.
                        if (!_playerDeferredSpawns.ContainsKey(player))
                        {
                            break;
                        }
                        // The view leaves the set only after it has been sent; when the set
                        // empties, the player becomes a full subscriber of its partial groups.
                        spawnCount++;
                        list.Remove(toSpawn);
                        if (list.Count == 0)
                        {
                            UpgradePlayerSubscription(player);
                        }
                    }
                    // The check runs after each player, so one pass sends at most 11 spawns.
                    if (spawnCount > 10)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged with its stack trace and then rethrown out of the
                // iterator.
                Debug.Log("Exception in deferred spawn loop: " + ex.Message + " " + ex.StackTrace);
                throw;
            }
            yield return SlowUpdateConst.WaitOneTenth;
        }
    }

    internal bool HasPendingDestroy(NetworkView view)
    {
        // True while a BDES for this view's subID is waiting in the buffer, meaning the object is
        // due to be destroyed.
        return _deferredDestroyBuffer.Contains(view.viewID.subID);
    }
}
