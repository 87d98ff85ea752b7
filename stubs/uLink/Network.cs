// Stand-in for uLink (MuchDifferent networking): Network (the TCP server or client of this process) and NetworkTime.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace uLink
{
    public static class NetworkTime
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static double localTime => _clock.Elapsed.TotalSeconds;

        // The server's clock; a client adds the offset it learnt when it connected.
        public static double serverTime => localTime + Network.ServerTimeOffset;
    }

    // One peer per process: a server or a client. Each socket has a reader thread that queues what
    // arrives; the engine's NetworkPump runs it on the main thread. Frames are an Int32 length, then a
    // kind byte: Hello (client), Welcome (server: player id, server time),
    // Rpc (view id, name, flags, timestamp, arguments), Bye (server: reason).
    public static class Network
    {
        private const byte Hello = 1, Welcome = 2, Rpc = 3, Bye = 4;

        private sealed class Connection
        {
            public TcpClient Tcp;
            public NetworkStream Stream;
            public int Session;
            public NetworkPlayer Player = NetworkPlayer.unassigned;
            public bool Closed;
            public readonly NetworkStatistics Stats = new NetworkStatistics();
        }

        private sealed class BufferedRPC
        {
            public NetworkView View;
            public NetworkFlags Flags;
            public string Name;
            public bool ExceptOwner;
            public byte[] Args;
        }

        private static readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
        private static readonly Dictionary<NetworkPlayer, Connection> _clients = new Dictionary<NetworkPlayer, Connection>();
        private static readonly List<BufferedRPC> _buffered = new List<BufferedRPC>();
        private static TcpListener _listener;
        private static Connection _server;
        private static int _session;
        private static int _nextPlayerId;
        private static double _lastStatsTime;

        static Network()
        {
            EngineLoop.NetworkPump += Pump;
        }

        internal static double ServerTimeOffset;

        private static NetworkPeerType _peerType;

        public static bool isServer => _peerType == NetworkPeerType.Server;

        public static bool isClient => _peerType == NetworkPeerType.Client;

        public static NetworkPlayer player { get; private set; } = NetworkPlayer.unassigned;

        public static int maxConnections { get; private set; }

        public static NetworkPlayer[] connections =>
            isServer ? _clients.Keys.ToArray() : isClient ? new[] { NetworkPlayer.server } : new NetworkPlayer[0];

        public static NetworkConnectionError InitializeServer(int maxConnections, int port, bool useNat = false)
        {
            if (_peerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            // useNat is ignored here. In uLink it asks for NAT punchthrough.
            var listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("uLink: cannot listen on port " + port + ": " + e.Message);
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            _listener = listener;
            Network.maxConnections = maxConnections;
            _peerType = NetworkPeerType.Server;
            player = NetworkPlayer.server;
            _nextPlayerId = 1;
            int session = _session;
            StartThread(() =>
            {
                try
                {
                    while (true)
                    {
                        Open(listener.AcceptTcpClient(), session);
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            _inbox.Enqueue(() => SendToScripts("uLink_OnServerInitialized"));
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string host, int remotePort)
        {
            if (_peerType != NetworkPeerType.Disconnected)
            {
                return NetworkConnectionError.AlreadyConnectedToServer;
            }
            _peerType = NetworkPeerType.Connecting;
            var hello = new BitStream(false);
            hello.WriteByte(Hello);
            int session = _session;
            StartThread(() =>
            {
                try
                {
                    var tcp = new TcpClient();
                    tcp.Connect(host, remotePort);
                    _inbox.Enqueue(() =>
                    {
                        if (session != _session)
                        {
                            tcp.Close();
                            return;
                        }
                        _server = Open(tcp, session);
                        Send(_server, hello);
                    });
                }
                catch (Exception e)
                {
                    _inbox.Enqueue(() =>
                    {
                        if (session == _session)
                        {
                            Debug.Log("uLink: failed to connect to " + host + ":" + remotePort + ": " + e.Message);
                            Reset();
                            SendToScripts("uLink_OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                        }
                    });
                }
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            if (_peerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            bool wasConnected = _peerType != NetworkPeerType.Connecting;
            foreach (Connection connection in _clients.Values)
            {
                SendBye(connection, NetworkConnectionError.NoError);
            }
            Reset();
            if (wasConnected)
            {
                SendToScripts("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
            }
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification)
        {
            if (!isServer || !_clients.TryGetValue(target, out Connection connection))
            {
                return;
            }
            if (sendDisconnectionNotification)
            {
                SendBye(connection, NetworkConnectionError.NoError);
            }
            DropPlayer(connection);
        }

        public static NetworkStatistics GetStatistics(NetworkPlayer target)
        {
            if (isServer && _clients.TryGetValue(target, out Connection connection))
            {
                return connection.Stats;
            }
            return isClient && target.isServer ? _server.Stats : null;
        }

        internal static bool IsConnected(NetworkPlayer target) =>
            isServer ? target.isServer || _clients.ContainsKey(target) : isClient && (target.isServer || target == player);

        internal static byte[] Serialize(object[] args)
        {
            var stream = new BitStream(false);
            foreach (object arg in args ?? new object[0])
            {
                stream.Write(arg);
            }
            return stream._data;
        }

        internal static void SendRPC(NetworkView view, NetworkFlags flags, string name, NetworkPlayer target, byte[] args)
        {
            if (target == player && _peerType != NetworkPeerType.Disconnected)
            {
                view.Receive(name, args, new NetworkMessageInfo(player, NetworkTime.serverTime, NetworkTime.serverTime, flags, view));
            }
            else if (isServer && _clients.TryGetValue(target, out Connection client))
            {
                Send(client, RpcFrame(view, flags, name, args));
            }
            else if (isClient && target.isServer)
            {
                Send(_server, RpcFrame(view, flags, name, args));
            }
            else
            {
                Debug.LogWarning("uLink: RPC " + name + " not sent, " + target + " is not connected to " + player);
            }
        }

        // A client reaches only the server (Others and All go there); the server reaches its clients.
        internal static void SendRPC(NetworkView view, NetworkFlags flags, string name, RPCMode mode, byte[] args)
        {
            if (mode == RPCMode.Server || mode == RPCMode.Owner)
            {
                SendRPC(view, flags, name, mode == RPCMode.Server ? NetworkPlayer.server : view.owner, args);
                return;
            }
            bool exceptOwner = mode == RPCMode.OthersExceptOwner || mode == RPCMode.OthersExceptOwnerBuffered;
            foreach (NetworkPlayer target in connections)
            {
                if (!(exceptOwner && target == view.owner))
                {
                    SendRPC(view, flags, name, target, args);
                }
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered)
            {
                SendRPC(view, flags, name, player, args);
            }
            if (isServer && (mode == RPCMode.OthersBuffered || mode == RPCMode.OthersExceptOwnerBuffered || mode == RPCMode.AllBuffered))
            {
                _buffered.Add(new BufferedRPC { View = view, Flags = flags, Name = name, ExceptOwner = exceptOwner, Args = args });
            }
        }

        private static BitStream RpcFrame(NetworkView view, NetworkFlags flags, string name, byte[] args)
        {
            var frame = new BitStream(false);
            frame.WriteByte(Rpc);
            frame.WriteNetworkViewID(view.viewID);
            frame.WriteString(name);
            frame.WriteByte((byte)flags);
            frame.Write(NetworkTime.serverTime);
            frame.Write(new BitStream(args, false));
            return frame;
        }

        private static void StartThread(ThreadStart body) => new Thread(body) { IsBackground = true }.Start();

        // Runs on a background thread: the reader queues each frame, then the loss of the link.
        private static Connection Open(TcpClient tcp, int session)
        {
            tcp.NoDelay = true;
            var connection = new Connection { Tcp = tcp, Stream = tcp.GetStream(), Session = session };
            StartThread(() =>
            {
                try
                {
                    var header = new byte[4];
                    while (true)
                    {
                        connection.Stream.ReadExactly(header);
                        int length = BitConverter.ToInt32(header, 0);
                        if (length <= 0 || length > 64 << 20)
                        {
                            throw new InvalidOperationException("bad frame length " + length);
                        }
                        var body = new byte[length];
                        connection.Stream.ReadExactly(body);
                        Interlocked.Add(ref connection.Stats.BytesIn, length + 4);
                        Interlocked.Increment(ref connection.Stats.PacketsIn);
                        _inbox.Enqueue(() => Receive(connection, new BitStream(body, false)));
                    }
                }
                catch (Exception)
                {
                    _inbox.Enqueue(() => Lost(connection));
                }
            });
            return connection;
        }

        private static void Send(Connection connection, BitStream frame)
        {
            ReadOnlySpan<byte> body = frame.Written;
            var bytes = new byte[body.Length + 4];
            BitConverter.TryWriteBytes(bytes, body.Length);
            body.CopyTo(bytes.AsSpan(4));
            try
            {
                lock (connection)
                {
                    connection.Stream.Write(bytes, 0, bytes.Length);
                }
                Interlocked.Add(ref connection.Stats.BytesOut, bytes.Length);
            }
            catch (Exception)
            {
                _inbox.Enqueue(() => Lost(connection));
            }
        }

        private static void SendBye(Connection connection, NetworkConnectionError reason)
        {
            var frame = new BitStream(false);
            frame.WriteByte(Bye);
            frame.WriteInt32((int)reason);
            Send(connection, frame);
        }

        // A connection of an earlier session (say, accepted but not yet admitted when the server
        // stopped) is closed when it is next heard from.
        private static bool IsLive(Connection connection)
        {
            if (connection.Session != _session && !connection.Closed)
            {
                Close(connection);
            }
            return connection.Session == _session && !connection.Closed;
        }

        private static void Close(Connection connection)
        {
            connection.Closed = true;
            connection.Tcp.Close();
        }

        private static void Receive(Connection connection, BitStream frame)
        {
            if (!IsLive(connection))
            {
                return;
            }
            byte kind = frame.ReadByte();
            if (kind == Rpc)
            {
                NetworkViewID viewID = frame.ReadNetworkViewID();
                string name = frame.ReadString();
                var flags = (NetworkFlags)frame.ReadByte();
                double timestamp = frame.Read<double>();
                NetworkPlayer sender = isServer ? connection.Player : NetworkPlayer.server;
                if (sender == NetworkPlayer.unassigned)
                {
                    return;
                }
                NetworkView view = NetworkView.Find(viewID);
                if (view == null)
                {
                    Debug.LogWarning("uLink: RPC " + name + " for unknown " + viewID + " from " + sender);
                    return;
                }
                view.Receive(name, frame.Read<BitStream>()._data, new NetworkMessageInfo(sender, timestamp, timestamp, flags, view));
            }
            else if (kind == Hello && isServer && connection.Player == NetworkPlayer.unassigned)
            {
                Admit(connection);
            }
            else if (kind == Welcome && _peerType == NetworkPeerType.Connecting)
            {
                player = new NetworkPlayer(frame.ReadInt32());
                ServerTimeOffset = frame.Read<double>() - NetworkTime.localTime;
                _peerType = NetworkPeerType.Client;
                SendToScripts("uLink_OnConnectedToServer");
            }
            else if (kind == Bye && !isServer)
            {
                var reason = (NetworkConnectionError)frame.ReadInt32();
                bool wasConnected = isClient;
                Reset();
                if (wasConnected)
                {
                    SendToScripts("uLink_OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
                }
                else
                {
                    SendToScripts("uLink_OnFailedToConnect", reason);
                }
            }
        }

        private static void Admit(Connection connection)
        {
            if (_clients.Count >= maxConnections)
            {
                SendBye(connection, NetworkConnectionError.TooManyConnectedPlayers);
                Close(connection);
                return;
            }
            connection.Player = new NetworkPlayer(_nextPlayerId++);
            _clients[connection.Player] = connection;
            var welcome = new BitStream(false);
            welcome.WriteByte(Welcome);
            welcome.WriteInt32(connection.Player.id);
            welcome.Write(NetworkTime.serverTime);
            Send(connection, welcome);
            _buffered.RemoveAll(b => b.View == null);
            foreach (BufferedRPC rpc in _buffered.Where(b => !(b.ExceptOwner && b.View.owner == connection.Player)).ToArray())
            {
                SendRPC(rpc.View, rpc.Flags, rpc.Name, connection.Player, rpc.Args);
            }
            SendToScripts("uLink_OnPlayerConnected", connection.Player);
        }

        private static void Lost(Connection connection)
        {
            if (!IsLive(connection))
            {
                return;
            }
            if (isServer)
            {
                DropPlayer(connection);
                return;
            }
            bool wasConnected = isClient;
            Reset();
            if (wasConnected)
            {
                SendToScripts("uLink_OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
            }
            else
            {
                SendToScripts("uLink_OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
            }
        }

        private static void DropPlayer(Connection connection)
        {
            Close(connection);
            if (_clients.Remove(connection.Player))
            {
                SendToScripts("uLink_OnPlayerDisconnected", connection.Player);
            }
        }

        // Closes every socket and forgets the session; whatever its threads still queue is ignored.
        private static void Reset()
        {
            _session++;
            _listener?.Stop();
            _listener = null;
            foreach (Connection connection in _clients.Values)
            {
                Close(connection);
            }
            if (_server != null)
            {
                Close(_server);
            }
            _server = null;
            _clients.Clear();
            _buffered.Clear();
            _inbox.Clear();
            _peerType = NetworkPeerType.Disconnected;
            player = NetworkPlayer.unassigned;
            ServerTimeOffset = 0;
        }

        private static void Pump()
        {
            for (int n = _inbox.Count; n > 0 && _inbox.TryDequeue(out Action action); n--)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError("uLink: " + e);
                }
            }
            double now = NetworkTime.localTime;
            double elapsed = now - _lastStatsTime;
            if (elapsed >= 1)
            {
                _lastStatsTime = now;
                foreach (Connection connection in _server == null ? _clients.Values : _clients.Values.Append(_server))
                {
                    NetworkStatistics s = connection.Stats;
                    long bytesIn = Interlocked.Read(ref s.BytesIn), bytesOut = Interlocked.Read(ref s.BytesOut);
                    s.bytesReceivedPerSecond = (bytesIn - s.LastBytesIn) / elapsed;
                    s.bytesSentPerSecond = (bytesOut - s.LastBytesOut) / elapsed;
                    s.LastBytesIn = bytesIn;
                    s.LastBytesOut = bytesOut;
                }
            }
        }

        // uLink's messages go to every active script that declares them.
        private static void SendToScripts(string message, object value = null)
        {
            foreach (UnityEngine.MonoBehaviour script in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            {
                if (script != null)
                {
                    EngineLoop.CallMethod(script, message, value, out _);
                }
            }
        }
    }
}
