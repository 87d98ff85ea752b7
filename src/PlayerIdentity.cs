using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>
/// A player as the server knows them across connections, keyed by Steam id. The same instance
/// stands for the player for as long as the server runs.
/// </summary>
public class PlayerIdentity
{
    public string Name;
    public CSteamID SteamId;
    public bool IsAdmin;
    public uint Score;
    /// <summary>
    /// Set once the client has built the world it was sent; the player then spawns.
    /// </summary>
    public bool IsLoaded;
    public uLink.NetworkPlayer? ConnectedNetworkPlayer;

    public PlayerIdentity(CSteamID steamId, string name)
    {
        SteamId = steamId;
        Name = name;
    }

    public bool IsConnected
    {
        get { return ConnectedNetworkPlayer.HasValue; }
    }

    /// <summary>
    /// The territory stakes this player is authorized on.
    /// </summary>
    public List<OwnershipStake> GetCurrentlySubbedStakes()
    {
        return OwnershipStake.GetAll().Where(x => x.AuthorizedPlayers.Contains(this)).ToList();
    }

    /// <summary>
    /// A point a few metres from one of the player's stakes, or null without stakes.
    /// </summary>
    public Vector3? GetRandomStakePointWithOffset()
    {
        List<OwnershipStake> stakes = GetCurrentlySubbedStakes();
        if (stakes.Count == 0)
        {
            return null;
        }
        Vector3 stake = stakes[Random.Range(0, stakes.Count)].transform.position;
        return stake + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward * 3f + Vector3.up;
    }
}
