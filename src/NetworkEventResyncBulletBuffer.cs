/*
 * Event with no payload. On the server and on the owning client it tells the equipped projectile
 * weapon to destroy its projectile buffer with a timeout.
 */
using UnityEngine;

public class NetworkEventResyncBulletBuffer : NetworkEventEquipBase<IProjectileBasedWeapon>
{

    public NetworkEventResyncBulletBuffer()
    {
        Recipients = ENetworkEventRecipients.AllExceptProxy;
        // Unlike the other equip events in this set, ExecuteLate is false here.
        ExecuteLate = false;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IProjectileBasedWeapon item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        DebugHelper.Dump("Triggering bullet buffer resync", 87, DebugLoggingLevel.High);
        // Only the standard server and client ticks act on it. Any other source only logs the dump
        // line.
        if (source == EEventExecutionSource.StandardTickServer || source == EEventExecutionSource.StandardTickClient)
        {
            item.DestroyProjectileBufferWithTimeout(handler);
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
    }
}
