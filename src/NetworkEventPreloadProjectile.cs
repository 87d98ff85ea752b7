/*
 * Owner-side event that links a network-instantiated projectile to the equipped projectile weapon
 * as its preloaded projectile. The view ID is resolved at execute time, and if the view is not
 * present yet the event is dropped with a log.
 */
using uLink;
using UnityEngine;

public class NetworkEventPreloadProjectile : NetworkEventEquipBase<IProjectileBasedWeapon>
{
    public uLink.NetworkViewID NetworkViewId;

    public NetworkEventPreloadProjectile()
    {
        Recipients = ENetworkEventRecipients.Owner;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, IProjectileBasedWeapon item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Skipped on client replay ticks, so the owner is not set again during re-simulation.
        if (source == EEventExecutionSource.ReplayTickClient) { return; }
        var view = Singleton<NetworkManager>.Instance.FindView(NetworkViewId);
        if (view == null) { Debug.Log("Load projectile RPC arrived before network instantiate :S"); return; }
        // The projectile is found by interface, so any component implementing IProjectile can be
        // linked.
        var projectile = view.GetComponentByInterface<IProjectile>();
        item.SetPreloadedProjectileOwner(handler, projectile);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        stream.Write(NetworkViewId);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        NetworkViewId = stream.Read<uLink.NetworkViewID>();
    }
}
