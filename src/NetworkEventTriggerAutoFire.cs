/*
 * Proxy event that turns automatic fire of the equipped AutomaticGunItem on or off. The flag is
 * serialized as a single bool.
 */
using uLink;
using UnityEngine;

public class NetworkEventTriggerAutoFire : NetworkEventEquipBase<AutomaticGunItem>
{
    public bool IsFiring;

    public NetworkEventTriggerAutoFire()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, AutomaticGunItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // No source check is made, so every execution passes the flag to the item.
        item.SetAutoFireProxy(handler, IsFiring);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(IsFiring);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        IsFiring = stream.Read<bool>();
    }
}
