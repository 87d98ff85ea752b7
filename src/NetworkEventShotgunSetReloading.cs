/*
 * Proxy event carrying one flag that sets the reloading state of the equipped ShotgunItem. The
 * flag is serialized as a single bool.
 */
using uLink;
using UnityEngine;

public class NetworkEventShotgunSetReloading : NetworkEventEquipBase<ShotgunItem>
{
    public bool IsReloading;

    public NetworkEventShotgunSetReloading()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, ShotgunItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // No source check is made, so every execution applies the flag.
        item.SetReloadingProxy(handler, IsReloading);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(IsReloading);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        IsReloading = stream.Read<bool>();
    }
}
