using Assets.Scripts.Core;

/// <summary>
/// Settings of the hosted game, mostly set by console words before or while hosting.
/// </summary>
public class ServerConfig
{
    public int Port = 12871;
    /// <summary>
    /// The Steam query port.
    /// </summary>
    public int MasterServerPort = 12881;
    public int MaxPlayers = 50;
    public string GameName = "Unnamed server";
    public string Map = "DiemensLand";
    public int TargetFPS = 60;
    public int FrameBudget = 100;
    /// <summary>
    /// Seconds between autosaves while hosting.
    /// </summary>
    public float AutoBackupInterval = 600f;
    /// <summary>
    /// Seconds a disconnected player's body stays in the world.
    /// </summary>
    public float CombatLogTimeout = 10f;
    public EServerPlayerLootMode PlayerLootMode = EServerPlayerLootMode.BackpackOnly;
    public float RespawnTimeCooldownSpeed = 1f;
    public float RespawnTimeCooldownIncrement = 5f;
}
