// Stand-in for Steamworks.NET: the game-server API, which keeps what is set on it.
using System.Collections.Generic;

namespace Steamworks
{
    public static class GameServer
    {
        public static bool Initialized { get; private set; }
        public static ushort GamePort { get; private set; }
        public static EServerMode ServerMode { get; private set; }

        /// <summary>
        /// This stub keeps only the game port and server mode, and it always returns true, whereas
        /// Steam's Init can fail and return false.
        /// </summary>
        public static bool Init(uint unIP, ushort usSteamPort, ushort usGamePort, ushort usQueryPort, EServerMode eServerMode, string pchVersionString)
        {
            GamePort = usGamePort;
            ServerMode = eServerMode;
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
        /// <summary>
        /// This stub drops the hook, so it is never called, unlike Steam, which passes warnings to
        /// it.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamGameServer
    {
        private static readonly HashSet<CSteamID> _sessions = new HashSet<CSteamID>();

        public static bool LoggedOn { get; private set; }
        public static bool HeartbeatsEnabled { get; private set; }
        public static string ServerName { get; private set; }

        /// <summary>Ids with an open auth session (BeginAuthSession accepted, no EndAuthSession yet).</summary>
        public static IReadOnlyCollection<CSteamID> Sessions => _sessions;

        // Only what the stand-in's callers read back is kept; the other settings have no effect here.
        public static void SetModDir(string pszModDir)
        {
        }

        public static void SetProduct(string pszProduct)
        {
        }

        public static void SetGameDescription(string pszGameDescription)
        {
        }

        public static void SetMaxPlayerCount(int cPlayersMax)
        {
        }

        public static void SetPasswordProtected(bool bPasswordProtected)
        {
        }

        public static void SetServerName(string pszServerName) => ServerName = pszServerName;

        public static void SetBotPlayerCount(int cBotplayers)
        {
        }

        public static void SetMapName(string pszMapName)
        {
        }

        public static void SetKeyValue(string pKey, string pValue)
        {
        }

        public static void EnableHeartbeats(bool bActive) => HeartbeatsEnabled = bActive;

        public static void ForceHeartbeat()
        {
        }

        public static void LogOnAnonymous()
        {
            // Logging on always succeeds here and posts SteamServersConnected_t, whereas Steam can
            // post SteamServerConnectFailure_t instead.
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
