/*
 * Proxy event with no payload that triggers the fire effect of the equipped item through
 * IEquipTriggerFire.
 */
using UnityEngine;

public class NetworkEventTriggerFire : NetworkEventEquipBase<IEquipTriggerFire>
{
    public NetworkEventTriggerFire()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IEquipTriggerFire item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Any item implementing IEquipTriggerFire can receive it, and no source check is made.
        item.TriggerFireProxy(handler);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
    }
}
