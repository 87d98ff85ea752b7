/*
 * Proxy event that sets the throw state of the equipped ThrowableItem from two flags.
 */
using UnityEngine;

public class NetworkEventTriggerItemThrow : NetworkEventEquipBase<ThrowableItem>
{
    public bool IsCharging;
    public bool IsCancelling;

    public NetworkEventTriggerItemThrow()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, ThrowableItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Both flags go to the item together, so it can tell charging apart from cancelling.
        item.SetThrowingProxy(handler, IsCharging, IsCancelling);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // Charging is written before cancelling, and ReadLocalStream must read them in the same
        // order.
        stream.Write(IsCharging);
        stream.Write(IsCancelling);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        IsCharging = stream.Read<bool>();
        IsCancelling = stream.Read<bool>();
    }
}
