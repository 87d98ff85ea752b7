/*
 * Base for events that are written to a bit stream and executed against a GameObject. WriteStream
 * and ReadStream fix the header order as ExecuteLate, ExecutionTime, SessionId, followed by the
 * subclass payload. Every subclass must read its payload in the same order it writes it.
 */
using System;
using uLink;
using UnityEngine;

public abstract class NetworkEvent
{
    public Int32 ExecutionTime;
    public ENetworkEvent EventType;
    public Boolean HasExecuted;
    public ENetworkEventRecipients Recipients;
    public byte SessionId;
    public Boolean ExecuteLate = true;

    protected NetworkEvent() { }

    public void WriteStream(uLink.BitStream stream)
    {
        stream.Write(ExecuteLate);
        stream.Write(ExecutionTime);
        stream.Write(SessionId);
        WriteLocalStream(stream);
    }

    public void ReadStream(uLink.BitStream stream)
    {
        ExecuteLate = stream.Read<Boolean>();
        ExecutionTime = stream.Read<Int32>();
        SessionId = stream.Read<byte>();
        ReadLocalStream(stream);
    }

    /// <summary>
    /// The source argument lets subclasses skip work when history is replayed on a client.
    /// </summary>
    public abstract void Execute(GameObject target, EEventExecutionSource soruce, ENetworkEventExecutionTiming timing);
    protected abstract void WriteLocalStream(uLink.BitStream stream);
    protected abstract void ReadLocalStream(uLink.BitStream stream);
}
