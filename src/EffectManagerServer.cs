/*
 * Server-side senders that ask clients to play effects through RPCs named after the RPC methods in
 * EffectManager. Most broadcast to RPCMode.Others, while damage and beacon sync go to one player.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using uLink;

public class EffectManagerServer : Singleton <EffectManagerServer>
{

    
    /// <summary>
    /// Server only: gathers the positions and territory names of the player's subscribed stakes
    /// into two arrays, where index i of each belongs to the same stake, and sends them to that
    /// player alone.
    /// </summary>
    public void InitialiseClient(uLink.NetworkPlayer networkPlayer)
    {
        if (!uLink.Network.isServer)
            return;
        var identity = GameManager.Instance.GetIdentity(networkPlayer);
        var subbedStakes = identity.GetCurrentlySubbedStakes();
        var beaconPositions = new List<Vector3>();
        var names = new List<string>();
        for (int i = 0; i < subbedStakes.Count; i++)
        {
            var stake = subbedStakes[i];
            beaconPositions.Add(stake.transform.position);
            names.Add(stake.TerritoryName);
        }
        
        Instance.RPC("RPCBeaconMarkerSyncClient", networkPlayer, beaconPositions.ToArray(), names.ToArray());
    }

    public static void StandardPuffServer(EMaterialType type, Vector3 position, Vector3 normal)
    {
        Instance.RPC("SPR", uLink.RPCMode.Others, type, position, normal);
    }

    public static void ExplodeServer(Vector3 position, Vector3 normal)
    {
        Instance.RPC("RPCExplode", uLink.RPCMode.Others, position, normal);
    }

    public static void TakeDamageServer(Vector3 fromDirection, float amount, uLink.NetworkPlayer player)
    {
        Instance.RPC("TakeDamage", player, fromDirection, amount);
    }

    public static void PuffTreeServer(Vector3 position, Quaternion rotation)
    {
        Instance.RPC("RPCPuffTree", uLink.RPCMode.Others, position, rotation);
    }
    /// <summary>
    /// The default scale of 1 is above the 0.6 threshold, so clients show the particle puff as well
    /// as the sound.
    /// </summary>
    public static void CarImpactServer(Vector3 position, Quaternion rotation, float Scale = 1)
    {
        Instance.RPC("CarImpact", uLink.RPCMode.Others, position, rotation, Scale);
    }
    
    internal void HeadShotServer(Vector3 position, Vector3 velocity)
    {
        // Sent unreliably, so a lost headshot effect is not resent.
        UnreliableRPC("HeadshotClient", uLink.RPCMode.Others, position, velocity);
    }
}
