/*
 * Drives a session through EGameState. Host or Connect start it, uLink callbacks advance it, and
 * Disconnect or a lost connection end it through EndSession, which resets every per-session map.
 * On the server, a joining player moves from _pendingJoins through CheckLicence into _connected,
 * and into _playerEntities once SpawnWhenLoaded instantiates the entity. Coroutines that wait copy
 * _session and give up when it has changed, so work from an ended session cannot act on a new one.
 * Console and admin requests arrive as RPCs, are checked by IsAdmin and are answered through
 * Reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Steamworks;
using UnityEngine;
using Network = uLink.Network;
using NetworkConnectionError = uLink.NetworkConnectionError;
using NetworkDisconnection = uLink.NetworkDisconnection;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkView = uLink.NetworkView;
using RPCMode = uLink.RPCMode;

/// <summary>
/// The session: hosting and joining, the game state, the players the server knows (identities by
/// Steam id, entities by connection), admins, kicks and bans, quitting, and the local player with
/// its Rewired input.
///
/// Joining: the client connects and sends its Steam id, name, protocol version and a Steam auth
/// ticket ("Authenticate"). The server refuses wrong versions, banned ids and ids already in game,
/// checks the ticket with Steam and, when Steam confirms it, accepts the player ("Accepted"), sends
/// the structures (ConstructionManager) and spawns the player entity once the client has built
/// them ("Spawned"); the client is then ClientReady. Scene NetworkViews carry fixed view ids and are
/// registered with NetworkManager as manual views when a session starts.
/// </summary>
public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Sent by clients in Authenticate and reported to the master server; any mismatch refuses the
    /// join.
    /// </summary>
    private const int ProtocolVersion = 18;
    /// <summary>
    /// Seconds a connection may stay unaccepted before KickIfNotAuthenticated drops it.
    /// </summary>
    private const float AuthenticationTimeout = 30f;
    private const float HeartBeatInterval = 30f;

    /// <summary>
    /// The network prefab spawned for each player.
    /// </summary>
    public string PlayerPrefab = "Player";
    public bool HeadlessBuild;
    /// <summary>
    /// Ticks ahead that events are scheduled, so they reach the clients before they are due.
    /// </summary>
    public int NetEventFutureTickOffset = 4;
    public bool EnableSlackNotifications;
    public ServerConfig ServerConfig = new ServerConfig();
    public GameObject FocusedPlayer;
    public string LoadingText = string.Empty;
    public float LoadingProgress;

    /// <summary>
    /// Receives the old state and then the new one; SetState shields each listener from the others'
    /// exceptions.
    /// </summary>
    public event Action<EGameState, EGameState> OnGameStateChange;

    private class PendingJoin
    {
        public NetworkPlayer Player;
        public string Name;
    }

    /// <summary>
    /// Kept across sessions, because EndSession clears only the connection fields, so names and
    /// admin flags remain.
    /// </summary>
    private readonly Dictionary<ulong, PlayerIdentity> _identities = new Dictionary<ulong, PlayerIdentity>();
    /// <summary>
    /// Only accepted players; a connection still in Steam or licence checks is absent, which is
    /// what KickIfNotAuthenticated tests.
    /// </summary>
    private readonly Dictionary<NetworkPlayer, PlayerIdentity> _connected = new Dictionary<NetworkPlayer, PlayerIdentity>();
    /// <summary>
    /// An entry outlives its connection for the combat log timeout, until RemovePlayerEntity
    /// removes it.
    /// </summary>
    private readonly Dictionary<NetworkPlayer, GameObject> _playerEntities = new Dictionary<NetworkPlayer, GameObject>();
    /// <summary>
    /// Keyed by SteamID64 while Steam validates the ticket; one entry per id refuses a second
    /// concurrent join.
    /// </summary>
    private readonly Dictionary<ulong, PendingJoin> _pendingJoins = new Dictionary<ulong, PendingJoin>();
    private EGameState _state;
    private bool _isServerSession;
    // Player numbers restart with each server, so delayed work checks that its session still runs.
    private int _session;
    /// <summary>
    /// Null starts the server without loading a save.
    /// </summary>
    private string _saveToLoad;
    private string _connectHost;
    private int _connectPort;
    private Coroutine _quitRoutine;
    /// <summary>
    /// Set once the master server lists the game; clearing it also stops the heartbeat loop.
    /// </summary>
    private Guid? _masterServerGameId;

    public EGameState State => _state;

    public EGameState GameState => _state;

    public Rewired.Player CurrentPlayerInput { get; private set; }

    public CSteamID LocalIdentifier => Singleton<SteamworksManagerClient>.Instance.GetSteamId();

    public override void Awake()
    {
        base.Awake();
        // Local input always reads from Rewired player 0.
        CurrentPlayerInput = Rewired.ReInput.players.GetPlayer(0);
    }

    /// <summary>
    /// Starts Steam, then runs autoexec.cfg from the working directory through the console, one
    /// command a line.
    /// </summary>
    private void Start()
    {
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            Singleton<SteamworksManagerClient>.Instance.IsHeadlessServer = HeadlessBuild;
            Singleton<SteamworksManagerClient>.Instance.Initialize();
        }
        // Ready is set before autoexec runs, so its lines may host or connect, which both require
        // Ready or None.
        SetState(EGameState.Ready);
        if (File.Exists("autoexec.cfg") && Singleton<ConsoleManager>.HasInstance())
        {
            // Blank lines are skipped; every other line runs in file order.
            foreach (string line in File.ReadAllLines("autoexec.cfg").Where(x => x.Trim().Length > 0))
            {
                Singleton<ConsoleManager>.Instance.ExecuteCommand(line);
            }
        }
    }

    private void Update()
    {
        // ClientPending ends once Spawned has set FocusedPlayer.
        if (_state == EGameState.ClientPending && FocusedPlayer != null)
        {
            LoadingProgress = 1f;
            SetState(EGameState.ClientReady);
        }
    }

    public static GameObject GetPlayerEntity(NetworkPlayer player)
    {
        GameObject entity;
        // Also null when no GameManager exists, so static callers need no instance check.
        return HasInstance() && Instance._playerEntities.TryGetValue(player, out entity) ? entity : null;
    }

    /// <summary>
    /// Milliseconds since start, the initial data of network-instantiated objects.
    /// </summary>
    public static int GetSceneTime() => (int)(Time.time * 1000f);

    public static bool HasPlayer() => HasInstance() && Instance.FocusedPlayer != null;

    public static T PlayerComponent<T>() where T : Component => HasPlayer() ? Instance.FocusedPlayer.GetComponent<T>() : null;

    public static bool IsHeadlessMode() => HasInstance() && Instance.HeadlessBuild;

    public int GetProtocolVersion() => ProtocolVersion;

    public void Host(int port, string saveToLoad, string map)
    {
        // Hosting starts only from Ready or None, so a second call during a session is refused.
        if (_state != EGameState.Ready && _state != EGameState.None)
        {
            Debug.LogError("Already connected or hosting");
            return;
        }
        ServerConfig.Port = port;
        ServerConfig.Map = map;
        _saveToLoad = saveToLoad;
        LoadingText = "Starting server";
        Debug.Log("Hosting " + map + " on port " + port);
        // Success arrives later through uLink_OnServerInitialized; only an immediate error is
        // handled here, and the state is not changed.
        NetworkConnectionError error = Network.InitializeServer(ServerConfig.MaxPlayers, port);
        if (error != NetworkConnectionError.NoError)
        {
            LoadingText = "Failed to start server: " + error;
            Debug.LogError(LoadingText);
        }
    }

    public void Connect(string host, int port)
    {
        if (_state != EGameState.Ready && _state != EGameState.None)
        {
            Debug.LogError("Already connected or hosting");
            return;
        }
        _connectHost = host;
        _connectPort = port;
        // Connecting is set before the call, so an immediate failure, routed through
        // uLink_OnFailedToConnect, returns the state to Ready.
        SetState(EGameState.Connecting);
        LoadingText = "Connecting to " + host + ":" + port;
        LoadingProgress = 0.1f;
        Debug.Log(LoadingText);
        NetworkConnectionError error = Network.Connect(host, port);
        if (error != NetworkConnectionError.NoError)
        {
            uLink_OnFailedToConnect(error);
        }
    }

    public void CancelConnect()
    {
        if (_state == EGameState.Connecting || _state == EGameState.Connected || _state == EGameState.ClientPending)
        {
            Disconnect();
        }
    }

    public void Disconnect()
    {
        if (_state == EGameState.None || _state == EGameState.Ready)
        {
            return;
        }
        SetState(EGameState.Disconnecting);
        // uLink reports the disconnection at once, which usually ends the session already.
        Network.Disconnect();
        // If the state is still Disconnecting, no callback has ended the session, so it is ended
        // here.
        if (_state == EGameState.Disconnecting)
        {
            EndSession();
        }
    }

    /// <summary>
    /// Quits after delay seconds; a server saves first.
    /// </summary>
    public void Quit(int delay)
    {
        // A new request replaces any pending quit, so only the latest delay counts.
        CancelQuit();
        if (delay > 0)
        {
            Debug.Log("Quitting in " + delay + " seconds");
        }
        _quitRoutine = StartCoroutine(QuitAfter(delay));
    }

    public void CancelQuit()
    {
        if (_quitRoutine != null)
        {
            StopCoroutine(_quitRoutine);
            _quitRoutine = null;
            Debug.Log("Quit cancelled");
        }
    }

    private IEnumerator QuitAfter(int delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        // The save runs to completion before disconnecting, while the world is still in session.
        if (_isServerSession && Singleton<GameSerializer>.HasInstance())
        {
            yield return StartCoroutine(Singleton<GameSerializer>.Instance.SaveServer("autosave_" + ServerConfig.Map, true));
        }
        _quitRoutine = null;
        Disconnect();
        Application.Quit();
    }

    /// <summary>
    /// Restarts the server on another map; the players are disconnected and may join again.
    /// </summary>
    public void ChangeLevel(string level)
    {
        if (!_isServerSession)
        {
            Debug.Log("Only the server can change level");
            return;
        }
        Debug.Log("Changing level to " + level);
        // The port is read before Disconnect; EndSession returns the state to Ready, which Host
        // requires.
        int port = ServerConfig.Port;
        Disconnect();
        Host(port, null, level);
    }

    public void LoadServer(string saveName)
    {
        Singleton<GameSerializer>.Instance.LoadServer(saveName);
    }

    /// <summary>
    /// Applies the server settings: frame rate, the Steam server entry and the master server entry.
    /// </summary>
    public void InvalidateServerConfig()
    {
        // Applied on clients too; the Steam and master server steps are for servers only.
        Application.targetFrameRate = ServerConfig.TargetFPS;
        if (!_isServerSession)
        {
            return;
        }
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            Singleton<SteamworksManagerClient>.Instance.InvalidateServerConfig();
        }
        if (_masterServerGameId.HasValue)
        {
            StartCoroutine(UpdateMasterServer());
        }
    }

    private void uLink_OnServerInitialized()
    {
        // Must be set before StartNetworkSession, which sets scene views up differently for server
        // and client.
        _isServerSession = true;
        StartNetworkSession();
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            Singleton<SteamworksManagerClient>.Instance.InitializeServer();
        }
        InvalidateServerConfig();
        if (_saveToLoad != null)
        {
            LoadServer(_saveToLoad);
        }
        LoadingText = string.Empty;
        SetState(EGameState.Hosting);
        Notify("Server " + ServerConfig.GameName + " started on " + ServerConfig.Map);
        // Both coroutines end on their own: AutoBackup when _session changes, and the heartbeat
        // when _masterServerGameId is cleared.
        StartCoroutine(AutoBackup());
        StartCoroutine(RegisterWithMasterServer());
    }

    private void uLink_OnConnectedToServer()
    {
        SetState(EGameState.Connected);
        LoadingText = "Authenticating";
        LoadingProgress = 0.2f;
        StartNetworkSession();
        byte[] ticket = null;
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            ticket = Singleton<SteamworksManagerClient>.Instance.RequestAuthTicket();
            Singleton<SteamworksManagerClient>.Instance.ClientJoinedServer(_connectHost, _connectPort);
        }
        // Without Steam the ticket is empty, and Authenticate on the server refuses an empty
        // ticket.
        RPC("Authenticate", RPCMode.Server, LocalIdentifier.m_SteamID, PlayerPrefs.GetString("PlayerName", "UnknownPlayer"), ticket ?? new byte[0], ProtocolVersion);
    }

    private void uLink_OnFailedToConnect(NetworkConnectionError error)
    {
        LoadingText = "Failed to connect: " + error;
        Debug.LogError(LoadingText);
        SetState(EGameState.Ready);
    }

    private void uLink_OnDisconnectedFromServer(NetworkDisconnection mode)
    {
        // Ignored when EndSession has already run from Disconnect.
        if (_state != EGameState.Ready && _state != EGameState.None)
        {
            Debug.Log("Disconnected from server: " + mode);
            EndSession();
        }
    }

    /// <summary>
    /// A fresh NetworkManager with the scene's fixed views, and warm object pools.
    /// </summary>
    private void StartNetworkSession()
    {
        // Incrementing _session invalidates coroutines left from the previous session.
        _session++;
        NetworkManager networkManager = Singleton<NetworkManager>.Instance;
        networkManager.Reset();
        // Only views with a manual id are treated as scene views; the server passes 0, and clients
        // pass the id the view already carries.
        foreach (NetworkView view in FindObjectsOfType<NetworkView>().Where(x => x._manualViewID != 0))
        {
            if (_isServerSession)
            {
                networkManager.SetupManualView(view, 0);
            }
            else
            {
                networkManager.SetupManualViewClient(view, view.viewID);
            }
        }
        Singleton<NetworkObjectPool>.Instance.InitializePools(_isServerSession);
    }

    private void EndSession()
    {
        if (Singleton<NetworkManager>.HasInstance())
        {
            Singleton<NetworkManager>.Instance.DestroyAll();
            Singleton<NetworkManager>.Instance.Reset();
        }
        // Identities are kept for later sessions; only their link to this connection is cleared.
        foreach (PlayerIdentity identity in _connected.Values)
        {
            identity.ConnectedNetworkPlayer = null;
            identity.IsLoaded = false;
        }
        _connected.Clear();
        _pendingJoins.Clear();
        _playerEntities.Clear();
        FocusedPlayer = null;
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            if (_isServerSession)
            {
                Singleton<SteamworksManagerClient>.Instance.ShutdownServer();
            }
            else
            {
                Singleton<SteamworksManagerClient>.Instance.ClientDisconnectedFromServer();
                Singleton<SteamworksManagerClient>.Instance.CancelAuthTicket();
            }
        }
        // Clearing the id also ends the heartbeat loop in RegisterWithMasterServer.
        if (_masterServerGameId.HasValue)
        {
            StartCoroutine(MasterServerInterface.CloseGame(new MasterServerInterface.ReqObjCloseGame { GameId = _masterServerGameId }));
            _masterServerGameId = null;
        }
        _isServerSession = false;
        LoadingProgress = 0f;
        SetState(EGameState.Ready);
    }

    private void SetState(EGameState state)
    {
        EGameState old = _state;
        // A repeated state fires no event.
        if (old == state)
        {
            return;
        }
        _state = state;
        if (OnGameStateChange == null)
        {
            return;
        }
        // One failing listener must not keep the others from hearing of the change.
        foreach (Action<EGameState, EGameState> listener in OnGameStateChange.GetInvocationList())
        {
            try
            {
                listener(old, state);
            }
            catch (Exception e)
            {
                Debug.LogError("Game state listener failed: " + e);
            }
        }
    }

    public PlayerIdentity GetIdentity(NetworkPlayer player)
    {
        PlayerIdentity identity;
        return _connected.TryGetValue(player, out identity) ? identity : null;
    }

    public PlayerIdentity GetIdentity(ulong steamId)
    {
        PlayerIdentity identity;
        return _identities.TryGetValue(steamId, out identity) ? identity : null;
    }

    /// <summary>
    /// The name applies only to a new identity; an existing identity keeps its name.
    /// </summary>
    public PlayerIdentity GetOrCreateIdentity(CSteamID steamId, string playerName)
    {
        PlayerIdentity identity = GetIdentity(steamId.m_SteamID);
        if (identity == null)
        {
            identity = new PlayerIdentity(steamId, playerName);
            _identities[steamId.m_SteamID] = identity;
        }
        return identity;
    }

    public IEnumerable<PlayerIdentity> GetAllIdentities() => _identities.Values;

    /// <summary>
    /// The connected players that the server has accepted.
    /// </summary>
    public Dictionary<NetworkPlayer, PlayerIdentity> GetIdentityMap()
    {
        return _connected;
    }

    public int GetPlayerCount() => _connected.Count;

    /// <summary>
    /// Null when the scene has no spawn points; SpawnWhenLoaded then uses the origin.
    /// </summary>
    public Vector3? GetRandomSpawnPoint()
    {
        List<PlayerSpawnPoint> points = PlayerSpawnPoint.GetAll();
        if (points.Count == 0)
        {
            return null;
        }
        return points[UnityEngine.Random.Range(0, points.Count)].transform.position;
    }

    /// <summary>
    /// The localization key naming an object as a source of damage.
    /// </summary>
    public string GetDescriptionKey(GameObject source) => "EntityStats/Sources/" + source.name.Replace("(Clone)", string.Empty).Trim();

    public void SetAdmin(CSteamID steamId)
    {
        // Creates an identity with an empty name for an unknown id, so a player can be made admin
        // before joining.
        GetOrCreateIdentity(steamId, string.Empty).IsAdmin = true;
    }

    /// <summary>
    /// Disconnects every player, joined or joining, whose SteamID64 starts with the prefix.
    /// </summary>
    public void KickPlayer(string steamIdPrefix, string reason)
    {
        // Pending joins are matched on their Steam id key, so a player who is still authenticating
        // can be kicked. The prefix 123 matches both 1234 and 1239; an empty prefix would match
        // everyone, which the check below refuses.
        List<NetworkPlayer> players = _connected.Where(x => x.Value.SteamId.ToString().StartsWith(steamIdPrefix)).Select(x => x.Key)
            .Concat(_pendingJoins.Where(x => x.Key.ToString().StartsWith(steamIdPrefix)).Select(x => x.Value.Player))
            .ToList();
        if (steamIdPrefix.Length == 0 || players.Count == 0)
        {
            Debug.Log("No player found with id " + steamIdPrefix);
            return;
        }
        foreach (NetworkPlayer player in players)
        {
            PlayerIdentity identity = GetIdentity(player);
            Notify("Kicking " + (identity != null ? identity.Name : player.ToString()) + ": " + reason);
            StartCoroutine(DisconnectPlayerSync(player, reason));
        }
    }

    /// <summary>
    /// Tells the player why, then closes the connection a frame later.
    /// </summary>
    public IEnumerator DisconnectPlayerSync(NetworkPlayer player, string reason)
    {
        // The reason is sent first, and the close waits one frame, so the message can leave before
        // the connection closes.
        RPC("Kicked", player, reason);
        yield return null;
        Network.CloseConnection(player, true);
    }

    public void KillPlayerClient()
    {
        RPC("KillPlayerServer", RPCMode.Server);
    }

    /// <summary>
    /// Keeps the name for later sessions and, while connected, renames the player on the server.
    /// </summary>
    public void ChangeNameClient(string playerName)
    {
        PlayerPrefs.SetString("PlayerName", playerName);
        PlayerPrefs.Save();
        // Sent only after Accepted, since before that the server has no identity to rename.
        if (_state == EGameState.ClientPending || _state == EGameState.ClientReady)
        {
            RPC("ChangeNameServer", RPCMode.Server, playerName);
        }
    }

    /// <summary>
    /// Replaces the creatures: an admin's request removes them all and the spawners refill.
    /// </summary>
    public void RefreshAIClient()
    {
        // On the server the request runs directly, without the admin check.
        if (Network.isServer)
        {
            RefreshAI();
        }
        else
        {
            RPC("RefreshAIServer", RPCMode.Server);
        }
    }

    public void SteamTicketValidationResponse(CSteamID steamId, EAuthSessionResponse response)
    {
        bool valid = response == EAuthSessionResponse.k_EAuthSessionResponseOK;
        PendingJoin join;
        // A pending entry means this is the answer to the ticket that Authenticate submitted.
        if (_pendingJoins.TryGetValue(steamId.m_SteamID, out join))
        {
            _pendingJoins.Remove(steamId.m_SteamID);
            // The player left during validation, so only the Steam session is ended.
            if (!join.Player.isConnected)
            {
                Singleton<SteamworksManagerClient>.Instance.EndAuthSession(steamId);
            }
            else if (valid)
            {
                StartCoroutine(CheckLicence(join.Player, steamId, join.Name));
            }
            else
            {
                StartCoroutine(DisconnectPlayerSync(join.Player, "Steam authentication failed: " + response));
            }
            return;
        }
        // Steam may withdraw a ticket later, e.g. on a ban; the player then leaves.
        PlayerIdentity identity = GetIdentity(steamId.m_SteamID);
        // Only a refusal for a player still connected has an effect; a later OK answer changes
        // nothing.
        if (!valid && identity != null && identity.IsConnected)
        {
            StartCoroutine(DisconnectPlayerSync(identity.ConnectedNetworkPlayer.Value, "Steam authentication failed: " + response));
        }
    }

    private void uLink_OnPlayerConnected(NetworkPlayer player)
    {
        Debug.Log("Player " + player + " connected, authenticating");
        StartCoroutine(KickIfNotAuthenticated(player));
    }

    private void uLink_OnPlayerDisconnected(NetworkPlayer player)
    {
        // ToList runs before the removals, because a dictionary cannot change during enumeration.
        foreach (KeyValuePair<ulong, PendingJoin> join in _pendingJoins.Where(x => x.Value.Player == player).ToList())
        {
            _pendingJoins.Remove(join.Key);
        }
        PlayerIdentity identity;
        if (!_connected.TryGetValue(player, out identity))
        {
            return;
        }
        _connected.Remove(player);
        identity.ConnectedNetworkPlayer = null;
        identity.IsLoaded = false;
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            Singleton<SteamworksManagerClient>.Instance.EndAuthSession(identity.SteamId);
        }
        // Begins the teardown now; FinalDestroyPlayerObjects completes it after the combat log
        // timeout in RemovePlayerEntity.
        Singleton<NetworkManager>.Instance.BeginDestroyPlayerObjects(player);
        StartCoroutine(RemovePlayerEntity(player));
        Notify(identity.Name + " (" + identity.SteamId + ") left");
    }

    private IEnumerator KickIfNotAuthenticated(NetworkPlayer player)
    {
        int session = _session;
        yield return new WaitForSeconds(AuthenticationTimeout);
        // A new session, a disconnect or acceptance cancels the kick.
        if (session == _session && player.isConnected && !_connected.ContainsKey(player))
        {
            StartCoroutine(DisconnectPlayerSync(player, "Authentication timed out"));
        }
    }

    /// <summary>
    /// The body stays in the world for the combat log timeout before it goes.
    /// </summary>
    private IEnumerator RemovePlayerEntity(NetworkPlayer player)
    {
        int session = _session;
        yield return new WaitForSeconds(ServerConfig.CombatLogTimeout);
        // Skipped after a new session has started, since EndSession already cleared the map.
        if (session == _session)
        {
            _playerEntities.Remove(player);
            Singleton<NetworkManager>.Instance.FinalDestroyPlayerObjects(player);
        }
    }

    /// <summary>
    /// The master server's licence check: a player joins only when it answers ValidPlayer.
    /// </summary>
    private IEnumerator CheckLicence(NetworkPlayer player, CSteamID steamId, string playerName)
    {
        // Without a master server listing, Guid.Empty is sent as the game id; each request gets a
        // fresh challenge.
        var join = new MasterServerInterface.ReqObjJoinPlayer
        {
            GameId = _masterServerGameId ?? Guid.Empty,
            Challenge = Guid.NewGuid()
        };
        yield return StartCoroutine(MasterServerInterface.JoinPlayer(join));
        // The player may leave while the master server is answering.
        if (!player.isConnected)
        {
            yield break;
        }
        if (!join.Success || !join.ValidPlayer)
        {
            Singleton<SteamworksManagerClient>.Instance.EndAuthSession(steamId);
            // Success false means the request itself failed, reported in Message; Success true
            // with ValidPlayer false is a refusal, reported in InvalidMessage.
            StartCoroutine(DisconnectPlayerSync(player, "Licence check failed: " + (join.Success ? join.InvalidMessage : join.Message)));
            yield break;
        }
        AcceptPlayer(player, steamId, playerName);
        if (join.IsAdmin)
        {
            // The admin flag is set after acceptance, so the identity already exists.
            SetAdmin(steamId);
        }
    }

    private void AcceptPlayer(NetworkPlayer player, CSteamID steamId, string playerName)
    {
        PlayerIdentity identity = GetOrCreateIdentity(steamId, playerName);
        // The name is overwritten even for a known identity, so the latest join name wins.
        identity.Name = playerName;
        identity.ConnectedNetworkPlayer = player;
        // IsLoaded false keeps SpawnWhenLoaded waiting until it is set, which happens right below
        // when there is no ConstructionManager.
        identity.IsLoaded = false;
        _connected[player] = identity;
        Singleton<NetworkManager>.Instance.InitPlayer(player);
        Singleton<NetworkManager>.Instance.AddPlayerToGroup(player, 2);
        RPC("Accepted", player, ServerConfig.Map);
        Notify(playerName + " (" + steamId + ") joined");
        if (Singleton<SteamworksManagerClient>.HasInstance())
        {
            Singleton<SteamworksManagerClient>.Instance.InvalidateServerConfig();
        }
        if (Singleton<ConstructionManager>.HasInstance())
        {
            Singleton<ConstructionManager>.Instance.StartCoroutine(Singleton<ConstructionManager>.Instance.InitClientStructures(identity));
        }
        else
        {
            identity.IsLoaded = true;
        }
        StartCoroutine(SpawnWhenLoaded(identity, player));
    }

    private IEnumerator SpawnWhenLoaded(PlayerIdentity identity, NetworkPlayer player)
    {
        // Waits one frame at a time; leaving or reconnecting changes ConnectedNetworkPlayer and
        // ends the wait.
        while (identity.ConnectedNetworkPlayer == player && !identity.IsLoaded)
        {
            yield return null;
        }
        if (identity.ConnectedNetworkPlayer != player)
        {
            yield break;
        }
        // The scene time in milliseconds is the entity's initial data.
        GameObject entity = Singleton<NetworkManager>.Instance.NetInstantiate(player, PlayerPrefab, GetRandomSpawnPoint() ?? Vector3.zero, Quaternion.identity, GetSceneTime());
        if (entity == null)
        {
            Debug.LogError("No network prefab named " + PlayerPrefab);
            yield break;
        }
        _playerEntities[player] = entity;
        PlayerStatManager stats = entity.GetComponent<PlayerStatManager>();
        if (stats != null)
        {
            stats.AttachedIdentity = identity;
        }
        WorldItemInteractServer interact = entity.GetComponent<WorldItemInteractServer>();
        if (interact != null)
        {
            interact.OwnerIdentity = identity;
        }
        SendName(entity, identity.Name);
        // Only the subID is sent; the client rebuilds the view id with the server as owner in
        // Spawned.
        RPC("Spawned", player, entity.GetComponent<NetworkView>().viewID.subID);
        Singleton<EffectManagerServer>.Instance.InitialiseClient(player);
    }

    private static void SendName(GameObject entity, string playerName)
    {
        HurtMonoBehavior sender = entity.GetComponent<HurtMonoBehavior>();
        // Removing the earlier buffered UpdateName first leaves one name in the buffer, so late
        // joiners get only the current name.
        sender.RemoveRPCsByName("UpdateName");
        sender.RPC("UpdateName", RPCMode.OthersExceptOwnerBuffered, playerName);
    }

    private GameObject FindPlayerEntity(string playerName)
    {
        // An exact match on the lowercased name or on the SteamID64 comes first, so "bob" finds
        // Bob before Bobby; otherwise the first name containing the text is used.
        KeyValuePair<NetworkPlayer, PlayerIdentity> match = _connected.FirstOrDefault(x => (x.Value.Name ?? string.Empty).ToLower() == playerName || x.Value.SteamId.ToString() == playerName);
        // FirstOrDefault on no match returns a pair whose Value is null.
        if (match.Value == null)
        {
            match = _connected.FirstOrDefault(x => (x.Value.Name ?? string.Empty).ToLower().Contains(playerName));
        }
        return match.Value == null ? null : GetPlayerEntity(match.Key);
    }

    private void RefreshAI()
    {
        AnimalStatManager[] creatures = FindObjectsOfType<AnimalStatManager>();
        foreach (AnimalStatManager creature in creatures)
        {
            Singleton<NetworkManager>.Instance.NetDestroy(creature.networkView);
        }
        Debug.Log("Removed " + creatures.Length + " creatures");
    }

    private bool IsAdmin(NetworkPlayer player)
    {
        PlayerIdentity identity = GetIdentity(player);
        // Requests from the server itself always count as admin.
        return player.isServer || (identity != null && identity.IsAdmin);
    }

    /// <summary>
    /// Answers a console request: in the server's log for the server, in the sender's console
    /// otherwise.
    /// </summary>
    private void Reply(NetworkPlayer player, string text)
    {
        if (player.isServer)
        {
            Debug.Log(text);
        }
        else
        {
            Singleton<ConsoleManager>.Instance.RPC("AppendServerLog", player, text);
        }
    }

    private void Notify(string message)
    {
        Debug.Log(message);
        if (EnableSlackNotifications)
        {
            PostToSlackREST.PostMessage(message);
        }
    }

    [uLink.RPC]
    public void Authenticate(ulong steamId, string playerName, byte[] ticket, int version, NetworkMessageInfo info)
    {
        NetworkPlayer player = info.sender;
        PlayerIdentity known = GetIdentity(steamId);
        // Checks run in order: version, ban, then already in game or already joining; each refusal
        // kicks with its reason.
        if (version != ProtocolVersion)
        {
            StartCoroutine(DisconnectPlayerSync(player, "Version mismatch, the server runs version " + ProtocolVersion));
        }
        else if (Singleton<BanManager>.HasInstance() && Singleton<BanManager>.Instance.IsBanned(steamId))
        {
            StartCoroutine(DisconnectPlayerSync(player, "Banned from server"));
        }
        else if ((known != null && known.IsConnected) || _pendingJoins.ContainsKey(steamId))
        {
            StartCoroutine(DisconnectPlayerSync(player, "Already connected"));
        }
        else
        {
            // Registered before BeginAuthSession so that Steam's answer, through
            // SteamTicketValidationResponse, finds it. A blank name becomes UnknownPlayer, and
            // other names are trimmed.
            _pendingJoins[steamId] = new PendingJoin { Player = player, Name = string.IsNullOrEmpty(playerName) ? "UnknownPlayer" : playerName.Trim() };
            // An empty ticket or a refused session start removes the entry again and kicks the
            // player.
            if (ticket.Length == 0 || !Singleton<SteamworksManagerClient>.Instance.BeginAuthSession(ticket, new CSteamID(steamId)))
            {
                _pendingJoins.Remove(steamId);
                StartCoroutine(DisconnectPlayerSync(player, "Steam authentication failed"));
            }
        }
    }

    [uLink.RPC]
    public void Accepted(string map, NetworkMessageInfo info)
    {
        ServerConfig.Map = map;
        LoadingText = "Loading " + map;
        LoadingProgress = 0.5f;
        SetState(EGameState.ClientPending);
    }

    [uLink.RPC]
    public void Spawned(int viewId, NetworkMessageInfo info)
    {
        // Rebuilds the view id with the server as owner from the subID that SpawnWhenLoaded sent.
        NetworkView view = Singleton<NetworkManager>.Instance.FindView(new uLink.NetworkViewID(viewId, NetworkPlayer.server));
        if (view != null)
        {
            // Update then moves the state to ClientReady.
            FocusedPlayer = view.gameObject;
        }
    }

    [uLink.RPC]
    public void Kicked(string reason, NetworkMessageInfo info)
    {
        LoadingText = reason;
        Debug.LogError("Disconnected by the server: " + reason);
    }

    [uLink.RPC]
    public void KillPlayerServer(NetworkMessageInfo info)
    {
        // Only the sender's own entity is affected.
        GameObject entity = GetPlayerEntity(info.sender);
        if (entity != null)
        {
            entity.GetComponent<EntityStats>().GetFluidEffect(EEntityFluidEffectType.Health).SetValue(0f);
        }
    }

    [uLink.RPC]
    public void ChangeNameServer(string playerName, NetworkMessageInfo info)
    {
        PlayerIdentity identity = GetIdentity(info.sender);
        // Players not yet accepted are ignored.
        if (identity == null)
        {
            return;
        }
        Debug.Log(identity.Name + " is now called " + playerName);
        identity.Name = playerName;
        GameObject entity = GetPlayerEntity(info.sender);
        if (entity != null)
        {
            SendName(entity, playerName);
        }
    }

    [uLink.RPC]
    public void RefreshAIServer(NetworkMessageInfo info)
    {
        if (IsAdmin(info.sender))
        {
            RefreshAI();
        }
    }

    [uLink.RPC]
    public void GetServerStatus(NetworkMessageInfo info)
    {
        var status = new StringBuilder();
        // Produces a header such as "MyGame | Map | 3/16 players", followed by one line per
        // player.
        status.AppendLine(ServerConfig.GameName + " | " + ServerConfig.Map + " | " + _connected.Count + "/" + ServerConfig.MaxPlayers + " players");
        foreach (PlayerIdentity identity in _connected.Values)
        {
            status.AppendLine(identity.SteamId + " " + identity.Name + (identity.IsAdmin ? " (admin)" : string.Empty));
        }
        Reply(info.sender, status.ToString());
    }

    /// <summary>
    /// Admins only: moves the first named player to the second, both named by (part of) their name
    /// or their SteamID64.
    /// </summary>
    [uLink.RPC]
    public void TeleportPlayer(string fromPlayer, string toPlayer, NetworkMessageInfo info)
    {
        if (!IsAdmin(info.sender))
        {
            return;
        }
        GameObject source = FindPlayerEntity(fromPlayer);
        GameObject target = FindPlayerEntity(toPlayer);
        if (source == null || target == null)
        {
            Reply(info.sender, "No player named " + (source == null ? fromPlayer : toPlayer));
            return;
        }
        NetworkEntityManagerBase manager = source.GetComponent<NetworkEntityManagerBase>();
        // Scheduled NetEventFutureTickOffset ticks after the entity's current time, taking the
        // target's position and rotation at the moment of the request.
        manager.AddEvent(new NetworkEventTeleport
        {
            ExecutionTime = manager.EntityTime + NetEventFutureTickOffset,
            TargetPosition = target.transform.position,
            TargetDirection = target.transform.rotation
        }, true);
        Reply(info.sender, "Teleported " + fromPlayer + " to " + toPlayer);
    }

    private IEnumerator AutoBackup()
    {
        int session = _session;
        while (session == _session && _isServerSession)
        {
            // At least one second passes between saves, even when the interval is 0 or negative.
            yield return new WaitForSeconds(Mathf.Max(ServerConfig.AutoBackupInterval, 1f));
            if (session == _session && _isServerSession && Singleton<GameSerializer>.HasInstance())
            {
                yield return StartCoroutine(Singleton<GameSerializer>.Instance.SaveServer("autosave_" + ServerConfig.Map, false));
            }
        }
    }

    /// <summary>
    /// Lists the game with the master server and sends a heartbeat every 30 s; commands that come
    /// back with it run in the console.
    /// </summary>
    private IEnumerator RegisterWithMasterServer()
    {
        var create = new MasterServerInterface.ReqObjCreateGame();
        yield return StartCoroutine(MasterServerInterface.CreateGame(create));
        // Also gives up when the session ended while the request was running.
        if (!create.Success || !_isServerSession)
        {
            Debug.LogWarning(create.Message);
            yield break;
        }
        Guid gameId = create.Result.Game.GameId;
        _masterServerGameId = gameId;
        yield return StartCoroutine(UpdateMasterServer());
        // Loops until EndSession clears the id or another registration replaces it.
        while (_masterServerGameId == gameId)
        {
            var heartBeat = new MasterServerInterface.ReqObjHeartBeat { GameId = gameId, PlayerCount = GetPlayerCount() };
            yield return StartCoroutine(MasterServerInterface.HeartBeat(heartBeat));
            // Commands run only when the heartbeat succeeded and returned a list.
            if (heartBeat.Success && heartBeat.Output.CommandList != null)
            {
                foreach (string command in heartBeat.Output.CommandList)
                {
                    Singleton<ConsoleManager>.Instance.ExecuteCommand(command);
                }
            }
            yield return new WaitForSeconds(HeartBeatInterval);
        }
    }

    private IEnumerator UpdateMasterServer()
    {
        // ExistingGameId names the listing to update; it is null before registration has finished.
        var update = new MasterServerInterface.ReqObjUpdateGame
        {
            ExistingGameId = _masterServerGameId,
            GameName = ServerConfig.GameName,
            Port = ServerConfig.Port,
            Map = ServerConfig.Map,
            MaxPlayers = ServerConfig.MaxPlayers,
            Version = ProtocolVersion
        };
        yield return StartCoroutine(MasterServerInterface.UpdateGame(update));
        if (!update.Success)
        {
            Debug.LogWarning(update.Message);
        }
    }
}
