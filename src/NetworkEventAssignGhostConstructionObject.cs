/*
 * Owner-side event that attaches a network-instantiated construction prefab to the equipped
 * ConstructionItem as its ghost. Only the view ID is sent.
 */
using uLink;
using UnityEngine;

public class NetworkEventAssignGhostConstructionObject : NetworkEventEquipBase<ConstructionItem>
{
    public uLink.NetworkViewID NetworkViewId;

    public NetworkEventAssignGhostConstructionObject()
    {
        Recipients = ENetworkEventRecipients.Owner;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, ConstructionItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Skipped during client replay ticks, so the ghost is not set again while history is
        // re-simulated.
        if (source == EEventExecutionSource.ReplayTickClient) { return; }

        var view = Singleton<NetworkManager>.Instance.FindView(NetworkViewId);
        // The view may not exist yet if this event arrives before the object is instantiated. In
        // that case the event is dropped with a log.
        if (view == null) { Debug.Log("Load projectile RPC arrived before network instantiate :S"); return; }
        var projectilePrefab = view.GetComponent<ConstructionPrefab>();
        // A view without a ConstructionPrefab component is rejected, and the object name is
        // logged.
        if (projectilePrefab == null) { Debug.LogError("Got the wrong type of prefab for construction, actually " + view.gameObject.name); return; }
        item.SetGhostPrefab(handler, projectilePrefab);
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
