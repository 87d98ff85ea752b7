/*
 * Holds the shapes that the master server's JSON replies are read into. MasterServerInterface
 * deserializes each reply into one of these classes and copies fields onto its request objects.
 * The properties and fields are plain containers with no logic of their own.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Pathfinding.Serialization.JsonFx;

public class MasterServerDataModel
{
    /// <summary>
    /// JoinPlayer only tests whether Flags is greater than zero, so any positive flag value is
    /// treated as Admin.
    /// </summary>
    public enum PlayerJoinFlags
    {
        None = 0,
        Admin = 1
    }

    public class GameRecord
    {
        /// <summary>
        /// GameId is the value sent back in update and heartbeat calls. Lookups by other clients go
        /// through PublicGameId.
        /// </summary>
        public Guid GameId { get; set; }
        public Guid PublicGameId { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime LastHeartBeat { get; set; }

        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public int Port { get; set; }
        public string Map { get; set; }
        public int Mode { get; set; }
        public int Tag { get; set; }
        public bool HasPassword { get; set; }
        public string IpAddress { get; set; }
        public int CurrentPlayers { get; set; }
        public int ServerVersion { get; set; }
    }

    public class CreateGameResult
    {
        public GameRecord Game { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    public class ChangeLogData
    {
#pragma warning disable 649 // "Field 'ChangeLogData.Data' is never assigned to "
        public string Data;
#pragma warning restore 649 // "Field 'ChangeLogData.Data' is never assigned to "
    }

    public class PlayerJoinGameResult
    {
        public Guid PlayerId { get; set; }
        public Guid GameId { get; set; }
        public bool Success { get; set; }
        public bool PlayerInGame { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds PlayerJoinFlags values as a plain int.
        /// </summary>
        public int Flags { get; set; }
    }

    public class HeartBeatResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Holds player ids that the server asks the game to remove. CommandList carries raw
        /// command strings alongside it.
        /// </summary>
        public List<Guid> KickList { get; set; }
        public List<string> CommandList { get; set; }
    }

    public class ServerListInfo
    {
#pragma warning disable 649 // "Field 'MasterServerDataModel.ServerListInfo.Games' is never assigned to
        public List<GameRecord> Games;
#pragma warning restore 649 // "Field 'MasterServerDataModel.ServerListInfo.Games' is never assigned to
    }
}
