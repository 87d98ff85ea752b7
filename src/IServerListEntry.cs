/*
 * One server list entry, identified by a Steam ID, with four flags for official, favourite, active
 * and updated state.
 */
using Steamworks;

public interface IServerListEntry
{

    CSteamID GetSteamID();
    /// <summary>
    /// Refreshes this entry from Steamworks game server details.
    /// </summary>
    void UpdateInfo(gameserveritem_t details);
    int GetServerVersion();
    string GetConnectionAddressString();
    bool IsValid();
    string GetServerName();
    int GetPlayers();
    string GetMap();
    int GetPing();
    int GetMaxPlayers();
    bool Official
    {
        get;
        set;
    }

    bool Favourite
    {
        get;
        set;
    }

    bool Active
    {
        get;
        set;
    }

    bool Updated
    {
        get;
        set;
    }
}
