/*
 * Territory stake that holds a list of authorized players and a territory name. Clients request
 * authorize, deauthorize or rename through RPCs; the server checks HasAuthority, applies the
 * change and rebroadcasts the state in a buffered RPC. Clients store that state as a
 * newline-joined name string and raise Invalidated. On the server the stake enters itself in
 * ConstructionManager.OwnershipCells at network start and removes itself on destroy. Serialization
 * stores the authorized players' Steam ids and the name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OwnershipStake : RefTrackedBehavior<OwnershipStake>, IComponentSerializable {
    /// <summary>
    /// Filled on the server; clients see the authorized players only as names in
    /// AuthorizedPlayersClient.
    /// </summary>
    public List<PlayerIdentity> AuthorizedPlayers;
    public string TerritoryName;
    public VoidEventHandler Invalidated;
    IUsable _usableBase;
    
    public string AuthorizedPlayersClient;

    public OwnershipStake() {
        AuthorizedPlayers = new List<PlayerIdentity>();
    }

    void Awake() {
        _usableBase = gameObject.GetComponentByInterface<IUsable>();
    }

    protected override void NetworkStart() {
        AuthorizedPlayers.Clear();
        TerritoryName = string.Empty;
        AuthorizedPlayersClient = string.Empty;
        
        if(uLink.Network.isServer) {
            // Replaces any stake already recorded for this ownership cell.
            Singleton<ConstructionManager>.Instance.OwnershipCells[ConstructionManager.GetOwnershipCell(transform.position)] = this;
            InvalidateServer();
        }
    }

    public void AuthorizeMe () {
        RPC("AuthorizeServer", uLink.RPCMode.Server);
    }

    public void DeauthorizeMe () {
        RPC("DeauthorizeServer", uLink.RPCMode.Server);
    }

    [uLink.RPC]
    public void AuthorizeServer(uLink.NetworkMessageInfo info) {
        if(!HasAuthority(info.sender))
            return;
        var player = GameManager.GetPlayerEntity(info.sender);
        if(player != null) {
            var identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
            Authorize(identity, player);
        }
    }
    
    [uLink.RPC]
    public void DeauthorizeServer(uLink.NetworkMessageInfo info) {
        if(!HasAuthority(info.sender))
            return;
        var player = GameManager.GetPlayerEntity(info.sender);
        if(player != null) {
            var identity = Singleton<GameManager>.Instance.GetIdentity(info.sender);
            Deauthorize(identity, player);
        }        
    }

    public void Deauthorize(PlayerIdentity identity, GameObject ownerEntity) {
        if(!AuthorizedPlayers.Contains(identity))
            return;
        AuthorizedPlayers.Remove(identity);
        Debug.Log("Deauthorizing player for region " + identity.Name);
        InvalidateServer();
    }

    public void Authorize(PlayerIdentity identity, GameObject ownerEntity) {
        // Duplicates are ignored, so a rebroadcast only happens when the list changes.
        if(AuthorizedPlayers.Contains(identity))
            return;
            
        AuthorizedPlayers.Add(identity);
        Debug.Log("Authorizing player for region " + identity.Name);
        InvalidateServer();
    }

    void InvalidateServer() {
        // Null names become empty lines; for example, two players named A and B give "A\nB".
        AuthorizedPlayersClient = string.Join("\n", AuthorizedPlayers.Select(x=>x.Name??string.Empty).ToArray());
        // Clearing earlier buffered updates leaves only this latest state for clients that join
        // later.
        RemoveRPCsByName("UpdateStateClient");
        RPC("UpdateStateClient", uLink.RPCMode.AllBuffered, AuthorizedPlayersClient, TerritoryName);
    }

    [uLink.RPC]
    public void UpdateStateClient(string authorized, string territoryName) {
        // The server keeps its own state; only clients apply the broadcast.
        if(uLink.Network.isServer)
            return;
        TerritoryName = territoryName;
        AuthorizedPlayersClient = authorized;
        if(Invalidated != null)
            Invalidated();
    }

    public void ChangeTerritoryName(string newName) {
        RPC("ChangeTerritoryNameServer", uLink.RPCMode.Server, newName);
    }

    [uLink.RPC]
    public void ChangeTerritoryNameServer (string newName, uLink.NetworkMessageInfo info) {
        if(!HasAuthority(info.sender))
            return;
        TerritoryName = newName;
        InvalidateServer();
    }

    public void Serialize (uLink.BitStream stream) {
        stream.WriteInt32(AuthorizedPlayers.Count);
        foreach(var ap in AuthorizedPlayers) {
            // Only Steam ids are written; DeSerialize resolves identities from them again.
            stream.WriteUInt64(ap.SteamId.m_SteamID);
        }
        stream.WriteString(TerritoryName);
    }

    public void DeSerialize (uLink.BitStream stream) {
        var count = stream.ReadInt32();
        for(int i = 0; i < count; i++) {
            // Ids with no known identity, and duplicates, are skipped.
            var player = Singleton<GameManager>.Instance.GetIdentity(stream.ReadUInt64());
            if(player !=null && !AuthorizedPlayers.Contains(player))
                AuthorizedPlayers.Add(player);
        }

        TerritoryName = stream.ReadString();
        
        // Rebroadcasts the loaded state to clients.
        InvalidateServer();
    }
    
    public override void OnNetDestroy() {
        base.OnNetDestroy();
        if(!uLink.Network.isServer)
            return;

        // Logs an error if the cell had no entry, for example after another stake replaced this
        // one there.
        if(!Singleton<ConstructionManager>.Instance.OwnershipCells.Remove(ConstructionManager.GetOwnershipCell(transform.position))) {
            Debug.LogError("Failed to remove ownership stake from ConstructionManager.OwnershipCells", this);
        }
    }
    
    /// <summary>
    /// Dead players are refused and the stake's network owner is allowed; anyone else needs IUsable
    /// permission for their InteractServer.
    /// </summary>
    public bool HasAuthority(uLink.NetworkPlayer player) {
        var playerObject = GameManager.GetPlayerEntity(player);
        var localPlayerManager = playerObject.GetComponent<PlayerStatManager>();
        if(localPlayerManager.Dead)
            return false;
        if(networkView.owner == player)
            return true;        
        return _usableBase.IsAllowed(localPlayerManager.InteractServer);
    }
}
