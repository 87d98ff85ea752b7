/*
 * Equips an item instance into a gear slot through the target's EquippedHandlerBase, except on
 * client replay ticks. The slot and the item are sent after the base header.
 */
using System;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class NetworkEventEquipGear : NetworkEvent
{
    public int SlotNumber;
    public ItemInstance EquippedItem;

    public NetworkEventEquipGear()
    {

    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        if (source != EEventExecutionSource.ReplayTickClient)
        {
            EquippedHandlerBase handler = target.GetComponent<EquippedHandlerBase>();
            handler.EquipGear(SlotNumber, EquippedItem);
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // The slot is written as 16 bits and read back as a signed Int16, so slot numbers must
        // stay within 0–32767 to read back unchanged.
        stream.WriteUInt16((UInt16)SlotNumber);
        ItemSerializer.WriteItemInstance(stream,EquippedItem);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        SlotNumber = stream.ReadInt16();
        EquippedItem = ItemSerializer.ReadItemInstance(stream);
    }

    public override string ToString()
    {
        // Relies on EquippedItem and its Item being set.
        return "Equip gear slot " + SlotNumber + " " + EquippedItem.Item.GetNameKey();
    }
}
