/*
 * Server-bound event that asks the equipped ConstructionItem to switch to another construction
 * prefab. The enum is passed to the item as an int.
 */
using System;
using uLink;
using UnityEngine;

public class NetworkEventChangeConstructionPrefab : NetworkEventEquipBase<ConstructionItem>
{
    public uLink.NetworkViewID NetworkViewId;
    public EConstructionPrefab Prefab;

    public NetworkEventChangeConstructionPrefab()
    {
        Recipients = ENetworkEventRecipients.Server;
        ExecuteLate = true;
        ExecutionTime = -1;
    }

    public override void Execute(EquippedHandlerBase handler, ConstructionItem item, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        // Client replay ticks do nothing.
        if (source == EEventExecutionSource.ReplayTickClient) { return; }
        item.ChangePrefabServer(handler, (int)Prefab);
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // The prefab enum is sent as a UInt16, so its values must fit in 0–65535. ReadLocalStream
        // casts it back.
        stream.Write((UInt16)Prefab);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        Prefab = (EConstructionPrefab)stream.Read<UInt16>();
    }
}
