// Stand-in for uLink (MuchDifferent networking): players, view ids, message info, modes, flags, statistics and results.
using System;

namespace uLink
{
    public readonly record struct NetworkPlayer(int id)
    {
        public static readonly NetworkPlayer server = new NetworkPlayer(0);
        public static readonly NetworkPlayer unassigned = new NetworkPlayer(-1);

        public bool isServer => id == 0;

        public bool isConnected => Network.IsConnected(this);

        public override string ToString() => id.ToString();
    }

    // Names a view across processes: the number and the player that allocated it. Id 0 is unassigned.
    public readonly record struct NetworkViewID(int id, NetworkPlayer owner)
    {
        public static readonly NetworkViewID unassigned = new NetworkViewID();

        public int subID => id;

        public bool isUnassigned => id == 0;

        public override string ToString() => "ViewID " + id + " (" + owner + ")";
    }

    public class NetworkMessageInfo
    {
        public readonly NetworkPlayer sender;
        // In server time, when the sender sent the message.
        public readonly double rawServerTimestamp;

        public NetworkMessageInfo(NetworkPlayer sender, double timestamp, double rawServerTimestamp, NetworkFlags flags, NetworkView networkView)
        {
            this.sender = sender;
            this.rawServerTimestamp = rawServerTimestamp;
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
        TooManyConnectedPlayers
    }

    // What went over one link: totals and the rates of the last whole second.
    public class NetworkStatistics
    {
        internal long BytesIn, BytesOut, PacketsIn;
        internal long LastBytesIn, LastBytesOut;

        public double bytesReceivedPerSecond { get; internal set; }

        public double bytesSentPerSecond { get; internal set; }

        public long packetsReceived => System.Threading.Interlocked.Read(ref PacketsIn);
    }
}
