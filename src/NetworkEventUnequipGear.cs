/*
 * Removes whatever is in a gear slot through the target's EquippedHandlerBase, except on client
 * replay ticks. Only the slot number is sent.
 */
using System;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class NetworkEventUnequipGear : NetworkEvent
{
    public int SlotNumber;

    public NetworkEventUnequipGear()
    {

    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        if (source != EEventExecutionSource.ReplayTickClient)
        {
            EquippedHandlerBase handler = target.GetComponent<EquippedHandlerBase>();
            handler.UnEquipGear(SlotNumber);
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // Written as 16 bits and read back as a signed Int16, so slot numbers must stay within
        // 0–32767.
        stream.WriteUInt16((UInt16)SlotNumber);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        SlotNumber = stream.ReadInt16();
    }

    public override string ToString()
    {
        // The text reads "Equip" even though the event unequips.
        return "Equip gear slot " + SlotNumber;
    }
}
