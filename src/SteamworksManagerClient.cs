/*
 * Runs the Steam client and, when hosting, the Steam game server. It starts the API, pumps both
 * callback queues each frame from a coroutine, and issues and checks auth session tickets. It also
 * publishes server details to the server list and sets rich presence so friends can join.
 * Initialize must run first: it sets InitializedClient, InitializeServer sets InitializedServer,
 * and these flags gate nearly every other call. Join requests arriving through Steam become
 * console "connect" commands, server ticket validation results go to GameManager, and OnDestroy
 * shuts both sessions down.
 */
using UnityEngine;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class SteamworksManagerClient : Singleton<SteamworksManagerClient>
{
    public const uint INADDR_ANY = 0;
    public bool InitializedServer, InitializedClient, IsHeadlessServer;
    public const uint STEAM_APP_ID = 0; // placeholder: set the application's Steam app id
    private bool _isWaitingOnAuthTicket;
    private uint ticketLength;
    private HAuthTicket _lastTicket;
    /// <summary>
    /// Fixed 2048-byte scratch space. RequestAuthTicket copies out only the bytes actually written.
    /// </summary>
    private readonly byte[] _ticketBuffer;
    private HAuthTicket _clientAuthTicket;
    protected Callback<ValidateAuthTicketResponse_t> _validateAuthResponseCallback;
    private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;
    private Callback<GetAuthSessionTicketResponse_t> _getAuthSessionTicketCallback;
    private Callback<SteamServersConnected_t> _serversConnected;
    private Callback<SteamServerConnectFailure_t> _serversConnectFailure;
    private Callback<SteamServersDisconnected_t> _serversDisconnected;
    private Callback<GameRichPresenceJoinRequested_t> _richPresenceJoinRequest;
    private Callback<GameServerChangeRequested_t> _gameServerChangeRequest;

    public SteamworksManagerClient()
    {
        _ticketBuffer = new byte[2048];
    }

    public void Initialize()
    {
        // Initialize runs the base Awake itself.
        base.Awake();
        _isWaitingOnAuthTicket = false;
        // These checks only log, and start-up carries on either way.
        if (!Packsize.Test())
        {
            Debug.LogError("Packsize Test returned false, " +
                    "the wrong version of Steamworks.NET is being run in this platform.", this);
        }
        if (!DllCheck.Test())
        {
            Debug.LogError("DllCheck Test returned false, One or more of the " +
                    "Steamworks binaries seems to be the wrong version.", this);
        }
        try
        {
            // When this returns true the process quits so Steam can relaunch it.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(STEAM_APP_ID)))
            {
                Application.Quit();
                return;
            }
        }
        catch (DllNotFoundException e)
        {
            Debug.LogError("Could not load steam_api.dll/so/dylib.\n" + e, this);
            Application.Quit();
            return;
        }
        // A headless server never starts the client API, so client callbacks, rich presence and
        // client ticket cancellation stay off.
        if (!IsHeadlessServer)
        {
            InitializedClient = SteamAPI.Init();
            if (!InitializedClient)
            {
                Debug.LogError
                ("SteamAPI_Init() failed. Is Steam running?", this);
            }
            else
            {
                Debug.Log("Steam client Initialized");
                // Each callback is created only when its field is null, so calling Initialize
                // again does not register a second handler. The fields also keep the callback
                // objects referenced.
                if (_richPresenceJoinRequest == null)
                {
                    _richPresenceJoinRequest = Callback<GameRichPresenceJoinRequested_t>.Create(OnGameRichPresenceJoinRequested);
                }
                if (_gameServerChangeRequest == null)
                {
                    _gameServerChangeRequest = Callback<GameServerChangeRequested_t>.Create(OnGameServerChangeRequested);
                }
            }
        }
        if (_serversConnected == null)
        {
            _serversConnected = Callback<SteamServersConnected_t>.CreateGameServer(OnServersConnected);
        }
        if (_serversConnectFailure == null)
        {
            _serversConnectFailure = Callback<SteamServerConnectFailure_t>.CreateGameServer(OnServersConnectFail);
        }
        if (_serversDisconnected == null)
        {
            _serversDisconnected = Callback<SteamServersDisconnected_t>.CreateGameServer(OnServersDisconnected);
        }
        // Started whether or not any init succeeded, because the loop checks the flags each frame.
        StartCoroutine(RunCallbacks());
    }

    private void OnGameServerChangeRequested(GameServerChangeRequested_t param)
    {
        Debug.Log("GameServerChangeRequested_t " + param.m_rgchServer);
        if (param.m_rgchServer == null)
        {
            return;
        }
        Singleton<ConsoleManager>.Instance.ExecuteCommand("connect " + param.m_rgchServer);
    }

    private void OnGameRichPresenceJoinRequested(GameRichPresenceJoinRequested_t param)
    {
        Debug.Log("GameRichPresenceJoinRequested_t " + param.m_rgchConnect);
        if (param.m_rgchConnect == null)
        {
            return;
        }
        // Matches the string ClientJoinedServer puts in the "connect" key. Dropping the leading
        // '+' turns "+connect host:port" into the console command "connect host:port".
        if (param.m_rgchConnect.StartsWith("+connect "))
        {
            Singleton<ConsoleManager>.Instance.ExecuteCommand(param.m_rgchConnect.Substring(1));
        }
    }

    public bool InitializeServer()
    {
        // IP 0 binds to any address. The Steam port is random in 1000 to 4999, since the integer
        // Random.Range excludes its upper bound. Game and query ports come from ServerConfig, and
        // the authentication mode requires ticket validation.
        InitializedServer = GameServer.Init(0, (ushort)UnityEngine.Random.Range(1000, 5000), (ushort)Singleton<GameManager>.Instance.ServerConfig.Port, (ushort)Singleton<GameManager>.Instance.ServerConfig.MasterServerPort, EServerMode.eServerModeAuthenticationAndSecure, 18.ToString());
        if (!InitializedServer)
        {
            Debug.LogError("SteamAPI_GameServer.Init() failed.", this);
            return false;
        }
        SteamGameServer.SetModDir("hurtworld");
        SteamGameServer.SetProduct("hurtworld");
        SteamGameServer.SetGameDescription("Hurtworld");
        // Anonymous logon and heartbeats list the server on the master server. Callbacks are
        // registered only after init has succeeded.
        SteamGameServer.LogOnAnonymous();
        SteamGameServer.EnableHeartbeats(true);
        Debug.Log("Steam GameServer initialized");
        InitServerCallbacks();
        return true;
    }

    /// <summary>
    /// Pushes the current ServerConfig and every known player's name and score to the server list,
    /// then forces a heartbeat so the change is published at once. Does nothing before
    /// InitializeServer succeeds.
    /// </summary>
    public void InvalidateServerConfig()
    {
        if (!InitializedServer)
        {
            return;
        }
        ServerConfig config = Singleton<GameManager>.Instance.ServerConfig;
        SteamGameServer.SetMaxPlayerCount(config.MaxPlayers);
        SteamGameServer.SetPasswordProtected(false);
        SteamGameServer.SetServerName(config.GameName);
        SteamGameServer.SetBotPlayerCount(0);
        SteamGameServer.SetMapName(config.Map);
        SteamGameServer.SetKeyValue("gametype", 18.ToString());
        Dictionary<uLink.NetworkPlayer, PlayerIdentity> playersSorted = Singleton<GameManager>.Instance.GetIdentityMap();
        foreach (PlayerIdentity pid in playersSorted.Values)
        {
            SteamGameServer.BUpdateUserData(pid.SteamId, pid.Name, pid.Score);
        }
        SteamGameServer.ForceHeartbeat();
    }

    public void InitServerCallbacks()
    {
        if (!InitializedServer)
        {
            return;
        }
        // The delegate is stored in a field so it stays referenced while native code holds it.
        _steamAPIWarningMessageHook = SteamAPIDebugTextHook;
        SteamGameServerUtils.SetWarningMessageHook(_steamAPIWarningMessageHook);
        // Results arrive here after BeginAuthSession and are passed on to GameManager by
        // OnValidateAuthTicketResponse.
        _validateAuthResponseCallback = Callback<ValidateAuthTicketResponse_t>.CreateGameServer(OnValidateAuthTicketResponse);
    }

    private void OnServersDisconnected(SteamServersDisconnected_t param)
    {
        Debug.LogFormat("SteamServersDisconnected: {0}", param.m_eResult.ToString());
    }

    private void OnServersConnectFail(SteamServerConnectFailure_t param)
    {
        Debug.LogFormat("SteamServerConnectFailure: {0}", param.m_eResult.ToString());
    }

    private void OnServersConnected(SteamServersConnected_t param)
    {
        Debug.LogFormat("SteamServerConnected");
    }

    IEnumerator RunCallbacks()
    {
        while (true)
        {
            if (InitializedServer)
            {
                // Each queue is pumped only while its API is initialized. ShutdownServer clears
                // InitializedServer, so server pumping stops.
                GameServer.RunCallbacks();
            }
            if (InitializedClient)
            {
                SteamAPI.RunCallbacks();
            }
            yield return null;
        }
    }

    void OnEnable()
    {
        // These register only if the client is already initialized when the component is enabled.
        if (InitializedClient)
        {
            if (_steamAPIWarningMessageHook == null && InitializedClient)
            {
                _steamAPIWarningMessageHook = SteamAPIDebugTextHook;
                SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);
            }
            if (_getAuthSessionTicketCallback == null)
            {
                _getAuthSessionTicketCallback = Callback<GetAuthSessionTicketResponse_t>.Create(OnAuthTicketResponse);
            }
        }
        InitServerCallbacks();
    }

    public byte[] RequestAuthTicket()
    {
        // A handle above 0 means an earlier ticket is still outstanding. It is cancelled before a
        // new one is issued, so at most one stays live.
        if (_lastTicket.m_HAuthTicket > 0)
        {
            SteamUser.CancelAuthTicket(_lastTicket);
            _lastTicket = new HAuthTicket();
        }
        // A headless server asks the game server interface for the ticket and anything else asks
        // the user interface. Both write into _ticketBuffer and set ticketLength.
        _clientAuthTicket = IsHeadlessServer ? SteamGameServer.GetAuthSessionTicket(_ticketBuffer, _ticketBuffer.Length, out ticketLength) : SteamUser.GetAuthSessionTicket(_ticketBuffer, _ticketBuffer.Length, out ticketLength);
        if (_clientAuthTicket != HAuthTicket.Invalid)
        {
            _isWaitingOnAuthTicket = true;
            _lastTicket = _clientAuthTicket;
            Debug.Log("Auth ticket initial result " + _clientAuthTicket.m_HAuthTicket);
        }
        else
        {
            Debug.LogError("Auth ticket request returned invalid");
            // Null means no ticket was issued, and callers must check for it.
            return null;
        }
        // Example: a 234-byte ticket yields a 234-byte array, not the whole 2048-byte buffer.
        var result = new byte[ticketLength];
        Buffer.BlockCopy(_ticketBuffer, 0, result, 0, (int)ticketLength);
        return result;
    }

    private void OnAuthTicketResponse(GetAuthSessionTicketResponse_t param)
    {
        // The first response consumes the flag. Later responses are logged and ignored until the
        // next request.
        if (_isWaitingOnAuthTicket)
        {
            _isWaitingOnAuthTicket = false;
            if (param.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("Steam auth ticket valid");
            }
            else
            {
                Debug.Log("Auth ticket failed response  " + param.m_hAuthTicket + " " + param.m_eResult);
            }
        }
        else
        {
            Debug.Log("Got auth ticket response despite not requesting one, ignoring");
        }
    }

    public void ClientJoinedServer(string ip, int port)
    {
        if (!InitializedClient)
        {
            return;
        }
        SteamFriends.SetRichPresence("connect", string.Format("+connect {0}:{1}", ip, port));
        SteamFriends.SetRichPresence("status", "In a Server");
    }

    public void ClientDisconnectedFromServer()
    {
        if (!InitializedClient)
        {
            return;
        }
        SteamFriends.ClearRichPresence();
        SteamFriends.SetRichPresence("status", "In Menu");
    }

    public bool BeginAuthSession(byte[] authTicket, CSteamID steamId, int ticketLen = -1)
    {
        // A positive ticketLen limits how much of authTicket is read; otherwise the whole array is
        // used. True only means the session started, and the final verdict comes later through the
        // validation callback.
        var b1 = SteamGameServer.BeginAuthSession(authTicket, ticketLen > 0 ? ticketLen : authTicket.Length, steamId);
        Debug.Log("Begin auth session result " + b1);
        return b1 == EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
    }

    public void EndAuthSession(CSteamID steamId)
    {
        SteamGameServer.EndAuthSession(steamId);
    }

    private void OnValidateAuthTicketResponse(ValidateAuthTicketResponse_t param)
    {
        Debug.Log("Got validate auth ticket repsonse " + param.m_eAuthSessionResponse);
        Singleton<GameManager>.Instance.SteamTicketValidationResponse(param.m_SteamID, param.m_eAuthSessionResponse);
    }

    public CSteamID GetSteamId()
    {
        return SteamUser.GetSteamID();
    }

    public override void OnDestroy()
    {
        // The server is shut down first, whatever the client state. The client ticket is cancelled
        // before SteamAPI.Shutdown.
        base.OnDestroy();
        ShutdownServer();
        if (!InitializedClient)
        {
            return;
        }
        if (_lastTicket.m_HAuthTicket > 0)
        {
            SteamUser.CancelAuthTicket(_lastTicket);
        }
        SteamAPI.Shutdown();
    }

    public void ShutdownServer()
    {
        if (InitializedServer)
        {
            SteamGameServer.EnableHeartbeats(false);
            SteamGameServer.LogOff();
            GameServer.Shutdown();
        }
        // Cleared even when the server never initialized, so repeated calls do nothing further.
        InitializedServer = false;
    }

    private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        // Severity is ignored, and every message is logged as a warning.
        Debug.LogWarning(pchDebugText);
    }

    public void CancelAuthTicket()
    {
        // Only the client ticket handle is cancelled and reset here.
        if (InitializedClient && _clientAuthTicket != HAuthTicket.Invalid)
        {
            SteamUser.CancelAuthTicket(_clientAuthTicket);
            _clientAuthTicket = HAuthTicket.Invalid;
        }
    }
}
