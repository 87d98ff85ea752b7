// Stand-in for uLink (MuchDifferent networking): players, view ids, message info, modes, flags, statistics and results.
using System;

namespace uLink
{
    public struct NetworkPlayer : IEquatable<NetworkPlayer>
    {
        public static readonly NetworkPlayer server = new NetworkPlayer(0);
        public static readonly NetworkPlayer unassigned = new NetworkPlayer(-1);

        public readonly int id;

        public NetworkPlayer(int id)
        {
            this.id = id;
        }

        public bool isServer => id == 0;

        public bool isConnected => Network.IsConnected(this);

        // What the player passed to Network.Connect after the password (server side only).
        public BitStream loginData => Network.GetLoginData(this);

        public bool Equals(NetworkPlayer other) => id == other.id;

        public override bool Equals(object obj) => obj is NetworkPlayer p && p.id == id;

        public override int GetHashCode() => id;

        public override string ToString() => id.ToString();

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a.id == b.id;

        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a.id != b.id;
    }

    // Names a view across processes: the number and the player that allocated it. Id 0 is unassigned.
    public struct NetworkViewID : IEquatable<NetworkViewID>
    {
        public static readonly NetworkViewID unassigned = new NetworkViewID();

        public readonly int id;
        public readonly NetworkPlayer owner;

        public NetworkViewID(int id, NetworkPlayer owner)
        {
            this.id = id;
            this.owner = owner;
        }

        public int subID => id;

        public bool isUnassigned => id == 0;

        public bool Equals(NetworkViewID other) => id == other.id && owner == other.owner;

        public override bool Equals(object obj) => obj is NetworkViewID v && Equals(v);

        public override int GetHashCode() => id * 397 ^ owner.id;

        public override string ToString() => "ViewID " + id + " (" + owner + ")";

        public static bool operator ==(NetworkViewID a, NetworkViewID b) => a.Equals(b);

        public static bool operator !=(NetworkViewID a, NetworkViewID b) => !a.Equals(b);
    }

    public class NetworkMessageInfo
    {
        public readonly NetworkPlayer sender;
        // Both in server time, when the sender sent the message.
        public readonly double timestamp;
        public readonly double rawServerTimestamp;
        public readonly NetworkFlags flags;
        public readonly NetworkView networkView;

        public NetworkMessageInfo(NetworkPlayer sender, double timestamp, double rawServerTimestamp, NetworkFlags flags, NetworkView networkView)
        {
            this.sender = sender;
            this.timestamp = timestamp;
            this.rawServerTimestamp = rawServerTimestamp;
            this.flags = flags;
            this.networkView = networkView;
        }
    }

    public enum RPCMode
    {
        Server,
        Owner,
        Others,
        OthersBuffered,
        OthersExceptOwner,
        OthersExceptOwnerBuffered,
        All,
        AllBuffered
    }

    // Unreliable sends go the reliable way; type safety is not checked.
    [Flags]
    public enum NetworkFlags : byte
    {
        Unreliable = 1,
        TypeUnsafe = 2
    }

    public enum NetworkPeerType
    {
        Disconnected,
        Connecting,
        Server,
        Client
    }

    public enum NetworkDisconnection
    {
        Disconnected,
        LostConnection
    }

    public enum NetworkConnectionError
    {
        NoError,
        ConnectionFailed,
        CreateSocketOrThreadFailure,
        AlreadyConnectedToServer,
        TooManyConnectedPlayers,
        InvalidPassword
    }

    // What went over one link: totals and the rates of the last whole second.
    public class NetworkStatistics
    {
        internal long BytesIn, BytesOut, PacketsIn, PacketsOut;
        internal long LastBytesIn, LastBytesOut;

        public double bytesReceivedPerSecond { get; internal set; }

        public double bytesSentPerSecond { get; internal set; }

        public long packetsReceived => System.Threading.Interlocked.Read(ref PacketsIn);
    }
}
