// Stand-in for Steamworks.NET: the game-server API, which keeps what is set on it.
using System.Collections.Generic;

namespace Steamworks
{
    public static class GameServer
    {
        public static bool Initialized { get; private set; }
        public static uint IP { get; private set; }
        public static ushort SteamPort { get; private set; }
        public static ushort GamePort { get; private set; }
        public static ushort QueryPort { get; private set; }
        public static EServerMode ServerMode { get; private set; }
        public static string Version { get; private set; }

        public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
        {
            IP = unIP;
            SteamPort = usSteamPort;
            GamePort = usGamePort;
            QueryPort = usQueryPort;
            ServerMode = eServerMode;
            Version = pchVersionString;
            Initialized = true;
            return true;
        }

        public static void RunCallbacks()
        {
            CallbackPump.Server.Run();
        }

        public static void Shutdown()
        {
            Initialized = false;
            SteamGameServer.LogOff();
            CallbackPump.Server.Clear();
        }
    }

    public static class SteamGameServerUtils
    {
        public static SteamAPIWarningMessageHook_t WarningMessageHook { get; private set; }

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            WarningMessageHook = pFunction;
        }
    }

    public static class SteamGameServer
    {
        private static readonly HashSet<CSteamID> _sessions = new HashSet<CSteamID>();

        public static string ModDir { get; private set; }
        public static string Product { get; private set; }
        public static string GameDescription { get; private set; }
        public static bool LoggedOn { get; private set; }
        public static bool HeartbeatsEnabled { get; private set; }
        public static int HeartbeatsForced { get; private set; }
        public static int MaxPlayerCount { get; private set; }
        public static bool PasswordProtected { get; private set; }
        public static string ServerName { get; private set; }
        public static int BotPlayerCount { get; private set; }
        public static string MapName { get; private set; }
        public static readonly Dictionary<string, string> KeyValues = new Dictionary<string, string>();
        public static readonly Dictionary<CSteamID, KeyValuePair<string, uint>> UserData = new Dictionary<CSteamID, KeyValuePair<string, uint>>();

        /// <summary>Ids with an open auth session (BeginAuthSession accepted, no EndAuthSession yet).</summary>
        public static IReadOnlyCollection<CSteamID> Sessions => _sessions;

        public static void SetModDir(string pszModDir) => ModDir = pszModDir;

        public static void SetProduct(string pszProduct) => Product = pszProduct;

        public static void SetGameDescription(string pszGameDescription) => GameDescription = pszGameDescription;

        public static void SetMaxPlayerCount(int cPlayersMax) => MaxPlayerCount = cPlayersMax;

        public static void SetPasswordProtected(bool bPasswordProtected) => PasswordProtected = bPasswordProtected;

        public static void SetServerName(string pszServerName) => ServerName = pszServerName;

        public static void SetBotPlayerCount(int cBotplayers) => BotPlayerCount = cBotplayers;

        public static void SetMapName(string pszMapName) => MapName = pszMapName;

        public static void SetKeyValue(string pKey, string pValue) => KeyValues[pKey] = pValue;

        public static void EnableHeartbeats(bool bActive) => HeartbeatsEnabled = bActive;

        public static void ForceHeartbeat() => HeartbeatsForced++;

        public static void LogOnAnonymous()
        {
            LoggedOn = true;
            CallbackPump.Server.Post(new SteamServersConnected_t());
        }

        public static void LogOff()
        {
            LoggedOn = false;
            _sessions.Clear();
        }

        public static bool BUpdateUserData(CSteamID steamIDUser, string pchPlayerName, uint uScore)
        {
            UserData[steamIDUser] = new KeyValuePair<string, uint>(pchPlayerName, uScore);
            return true;
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            return AuthTickets.Issue(pTicket, cbMaxTicket, out pcbTicket, CallbackPump.Server);
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            if (!AuthTickets.IsValid(pAuthTicket, cbAuthTicket, steamID))
            {
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            }
            if (!_sessions.Add(steamID))
            {
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
            }
            CallbackPump.Server.Post(new ValidateAuthTicketResponse_t
            {
                m_SteamID = steamID,
                m_eAuthSessionResponse = EAuthSessionResponse.k_EAuthSessionResponseOK
            });
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }

        public static void EndAuthSession(CSteamID steamID)
        {
            _sessions.Remove(steamID);
        }
    }
}
