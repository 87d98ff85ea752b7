/*
 * Proxy event that raises or lowers the equipped SpearItem. The flag is serialized as a single
 * bool.
 */
using uLink;
using UnityEngine;

public class NetworkEventTriggerSpearRaise : NetworkEventEquipBase<SpearItem>
{
    /// <summary>
    /// Defaults to true, so an event that never sets the flag raises the spear. Reading always
    /// overwrites it from the stream.
    /// </summary>
    public bool IsRaised = true;

    public NetworkEventTriggerSpearRaise()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, SpearItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        item.SetIsRaisedProxy(handler, IsRaised);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(IsRaised);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        IsRaised = stream.Read<bool>();
    }
}
