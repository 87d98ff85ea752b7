/*
 * Equips an item instance into an item slot, except on client replay ticks. The event's SessionId
 * is passed to the handler. NetworkEventEquipBase later compares each equip event's SessionId with
 * the handler's EquipSessionId.
 */
using System;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class NetworkEventEquipItem : NetworkEvent
{
    public int SlotNumber;
    public ItemInstance EquippedItem;

    public NetworkEventEquipItem()
    {

    }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        if (source != EEventExecutionSource.ReplayTickClient)
        {
            EquippedHandlerBase handler = target.GetComponent<EquippedHandlerBase>();
            handler.EquipItem(SlotNumber, EquippedItem, SessionId);
        }
    }

    protected override void WriteLocalStream(uLink.BitStream stream)
    {
        // The slot goes out as 16 bits and is read back as a signed Int16, so it must stay within
        // 0–32767.
        stream.WriteUInt16((UInt16)SlotNumber);
        ItemSerializer.WriteItemInstance(stream,EquippedItem);
        // SessionId is written here after the item, besides its place in the base header.
        // ReadLocalStream reads it at the same position.
        stream.WriteByte(SessionId);
    }

    protected override void ReadLocalStream(uLink.BitStream stream)
    {
        SlotNumber = stream.ReadInt16();
        EquippedItem = ItemSerializer.ReadItemInstance(stream);
        SessionId = stream.ReadByte();
    }

    public override string ToString()
    {
        return "Equip item slot " + SlotNumber + " " + EquippedItem.Item.GetNameKey();
    }
}
