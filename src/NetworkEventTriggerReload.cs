/*
 * Proxy event with no payload that starts the reload effect of the equipped projectile-based
 * weapon.
 */
using UnityEngine;

public class NetworkEventTriggerReload : NetworkEventEquipBase<IProjectileBasedWeapon>
{
    public NetworkEventTriggerReload()
    {
        Recipients = ENetworkEventRecipients.Proxy;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IProjectileBasedWeapon item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // No source check is made, so any projectile-based weapon equipped in the matching session
        // receives it.
        item.TriggerReloadProxy(handler);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
    }
}
