using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using BitStream = uLink.BitStream;
using Network = uLink.Network;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using RPCMode = uLink.RPCMode;

/// <summary>
/// The tick clock of a networked entity (20 ticks a second) and its queue of network events. An
/// event runs on every peer its Recipients name, at its ExecutionTime; -1 runs it at once. Events
/// travel in RPC "NE" as the sender's entity time, the event type and the event; the owner's events
/// go to the server, which relays those meant for proxies. A buffer key keeps the latest event of
/// that key for proxies that join later.
/// </summary>
public class NetworkEntityManagerBase : HurtMonoBehavior
{
    public const float TickSize = 0.05f;

    private static readonly List<Type> EventTypes = typeof(NetworkEvent).Assembly.GetTypes()
        .Where(x => x.IsSubclassOf(typeof(NetworkEvent)) && !x.IsAbstract)
        .OrderBy(x => x.FullName, StringComparer.Ordinal)
        .ToList();

    private readonly List<NetworkEvent> _events = new List<NetworkEvent>();
    private readonly Dictionary<int, BitStreamPooled> _bufferedEvents = new Dictionary<int, BitStreamPooled>();

    public int EntityTime { get; set; }
    public double EntityTimeFluid { get; set; }
    /// <summary>
    /// Advance the clock from the frame time instead of from network messages.
    /// </summary>
    public bool TickLocally { get; set; }

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        NetworkStart();
    }

    /// <summary>
    /// The server starts the clock at 0; a client's clock stays at -1 until the server's time
    /// arrives.
    /// </summary>
    protected virtual void NetworkStart()
    {
        EntityTime = Network.isServer ? 0 : -1;
        EntityTimeFluid = EntityTime;
        TickLocally = false;
        _events.Clear();
        DropBufferedEvents();
    }

    public void OnNetDestroy()
    {
        DropBufferedEvents();
    }

    public virtual void Tick()
    {
        EntityTime++;
        ApplyEvents(EntityTime, LocalSource());
    }

    /// <summary>
    /// amount is the number of ticks (fractional) the clock advanced.
    /// </summary>
    public virtual void NetworkUpdate(double amount)
    {
        while ((int)EntityTimeFluid > EntityTime)
        {
            Tick();
        }
    }

    public virtual void Update()
    {
        if (!TickLocally)
        {
            return;
        }
        double amount = Time.deltaTime / TickSize;
        EntityTimeFluid += amount;
        NetworkUpdate(amount);
    }

    public void AddEvent(NetworkEvent evt, bool reliable)
    {
        AddEvent(evt, reliable, -1);
    }

    public void AddEvent(NetworkEvent evt, bool reliable, int bufferKey)
    {
        ENetworkEventRecipients recipients = evt.Recipients;
        bool toOwner = IncludesOwner(recipients);
        bool toProxies = IncludesProxies(recipients);
        if (!Network.isServer)
        {
            if (toOwner && networkView.isMine)
            {
                Queue(evt);
            }
            if (IncludesServer(recipients) || toProxies)
            {
                BitStreamPooled lease = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
                WriteEvent(lease.Stream, evt);
                RPCS("NE", RPCMode.Server, reliable, lease);
            }
            return;
        }

        if (IncludesServer(recipients) || (toOwner && networkView.isMine))
        {
            Queue(evt);
        }
        toOwner = toOwner && !networkView.isMine;
        if (!toOwner && !toProxies)
        {
            return;
        }
        bool buffered = bufferKey >= 0 && toProxies;
        if (buffered)
        {
            RemoveBufferedKey(bufferKey);
        }
        BitStreamPooled stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(buffered, 6);
        WriteEvent(stream.Stream, evt);
        if (toOwner)
        {
            RPCS("NE", networkView.owner, reliable, stream);
        }
        if (toProxies)
        {
            RPCS("NE", buffered ? RPCMode.OthersExceptOwnerBuffered : RPCMode.OthersExceptOwner, reliable, stream);
        }
        if (buffered)
        {
            stream.AddReference();
            _bufferedEvents[bufferKey] = stream;
        }
    }

    /// <summary>
    /// Stops replaying the event buffered under this key to proxies that join later.
    /// </summary>
    public void RemoveBufferedKey(int bufferKey)
    {
        BitStreamPooled removed;
        if (!_bufferedEvents.TryGetValue(bufferKey, out removed))
        {
            return;
        }
        _bufferedEvents.Remove(bufferKey);
        // NetworkManager drops buffered RPCs by name only, so the other keys are registered again.
        RemoveRPCsByName("NE");
        DropReference(removed);
        foreach (BitStreamPooled stream in _bufferedEvents.Values)
        {
            Singleton<NetworkManager>.Instance.RegisterBufferedRPC(networkView, "NE", true, stream);
        }
    }

    public void ApplyEvents(int tick, EEventExecutionSource source)
    {
        Apply(tick, tick, source);
    }

    /// <summary>
    /// Runs every event due up to toTick, those after fromTick as on time and older ones as late.
    /// </summary>
    public void ApplyAllToTime(int fromTick, int toTick, EEventExecutionSource source)
    {
        Apply(toTick, fromTick + 1, source);
    }

    /// <summary>
    /// The handler of RPC "NE". The server runs only its owner's events and relays those meant for
    /// proxies; a client whose clock has not started takes the sender's time.
    /// </summary>
    protected void ReceiveEvent(BitStream stream, NetworkMessageInfo info)
    {
        int senderTime = stream.ReadInt32();
        int typeIndex = stream.ReadByte();
        if (typeIndex >= EventTypes.Count)
        {
            Debug.LogError("Unknown network event type " + typeIndex + " on " + name);
            return;
        }
        NetworkEvent evt = (NetworkEvent)Activator.CreateInstance(EventTypes[typeIndex]);
        evt.ReadStream(stream);
        if (!Network.isServer)
        {
            if (EntityTime < 0)
            {
                EntityTime = senderTime;
                EntityTimeFluid = senderTime;
            }
            Queue(evt);
            return;
        }
        if (info.sender != networkView.owner)
        {
            return;
        }
        if (IncludesServer(evt.Recipients))
        {
            Queue(evt);
        }
        if (IncludesProxies(evt.Recipients))
        {
            BitStreamPooled lease = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
            WriteEvent(lease.Stream, evt);
            RPCS("NE", RPCMode.OthersExceptOwner, true, lease);
        }
    }

    private void WriteEvent(BitStream stream, NetworkEvent evt)
    {
        stream.WriteInt32(EntityTime);
        stream.WriteByte((byte)EventTypes.IndexOf(evt.GetType()));
        evt.WriteStream(stream);
    }

    private void Queue(NetworkEvent evt)
    {
        if (evt.ExecutionTime < 0)
        {
            Execute(evt, LocalSource(), ENetworkEventExecutionTiming.Asap);
            return;
        }
        _events.Add(evt);
    }

    private void Apply(int tick, int onTimeFrom, EEventExecutionSource source)
    {
        // Events may queue more events while they run, so the due ones are taken out first.
        List<NetworkEvent> due = _events.Where(x => x.ExecutionTime <= tick).OrderBy(x => x.ExecutionTime).ToList();
        if (due.Count == 0)
        {
            return;
        }
        _events.RemoveAll(x => x.ExecutionTime <= tick);
        foreach (NetworkEvent evt in due)
        {
            bool late = evt.ExecutionTime < onTimeFrom;
            if (!late || evt.ExecuteLate)
            {
                Execute(evt, source, late ? ENetworkEventExecutionTiming.Late : ENetworkEventExecutionTiming.OnTick);
            }
        }
    }

    private void Execute(NetworkEvent evt, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        try
        {
            evt.Execute(gameObject, source, timing);
        }
        catch (Exception e)
        {
            Debug.LogError("Network event " + evt.GetType().Name + " failed on " + name + ": " + e);
        }
        evt.HasExecuted = true;
    }

    private EEventExecutionSource LocalSource()
    {
        if (Network.isServer)
        {
            return EEventExecutionSource.StandardTickServer;
        }
        return networkView.isMine ? EEventExecutionSource.StandardTickClient : EEventExecutionSource.StandardTickProxy;
    }

    private void DropBufferedEvents()
    {
        foreach (BitStreamPooled stream in _bufferedEvents.Values)
        {
            DropReference(stream);
        }
        _bufferedEvents.Clear();
    }

    private static void DropReference(BitStreamPooled stream)
    {
        stream.RemoveReference();
        if (!stream.HasReference())
        {
            Singleton<NetworkManager>.Instance.BitStreamPool.Release(stream);
        }
    }

    private static bool IncludesServer(ENetworkEventRecipients recipients)
    {
        return recipients == ENetworkEventRecipients.All || recipients == ENetworkEventRecipients.Server || recipients == ENetworkEventRecipients.AllExceptProxy;
    }

    private static bool IncludesOwner(ENetworkEventRecipients recipients)
    {
        return recipients != ENetworkEventRecipients.Server && recipients != ENetworkEventRecipients.Proxy;
    }

    private static bool IncludesProxies(ENetworkEventRecipients recipients)
    {
        return recipients == ENetworkEventRecipients.All || recipients == ENetworkEventRecipients.Proxy || recipients == ENetworkEventRecipients.Clients;
    }
}
