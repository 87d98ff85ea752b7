/*
 * Base for events aimed at the currently equipped item. Execute finds the EquippedHandlerBase and
 * drops the event unless its SessionId matches the handler's EquipSessionId. It then casts the
 * equipped item to TEquipmentType and forwards to the typed overload. Events for another equip
 * session, an empty hand or a different item type end without running.
 */
using System;
using Assets.Scripts.Core;
using UnityEngine;

public abstract class NetworkEventEquipBase<TEquipmentType> :  NetworkEvent
    where TEquipmentType : Assets.Scripts.Core.IItem
{
    protected NetworkEventEquipBase() { }

    public override void Execute(GameObject target, EEventExecutionSource source, ENetworkEventExecutionTiming timing)
    {
        EquippedHandlerBase handler = target.GetComponent<EquippedHandlerBase>();
        if (handler == null) { Debug.Log("NetworkEventEquip cant find handler on object" + target.name); return; }
        //dont execute if session doesnt match
        if (handler.EquipSessionId != SessionId) { return; }
        var item = handler.GetEquippedItem();
        if (item == null) { return; }
        TEquipmentType realweapon;
        // A failed cast throws InvalidCastException. It is caught here so the actual and expected
        // types are logged and the event is dropped.
        try { realweapon = (TEquipmentType)item.Item; }
        catch (Exception)
        {
            Debug.Log("NetworkEventEquip found wrong item " + item.Item.GetType() + " Expected:" + typeof(TEquipmentType));
            return;
        }
        Execute(handler, realweapon, source, timing);
    }

    public abstract void Execute(EquippedHandlerBase handler, TEquipmentType item, EEventExecutionSource source, ENetworkEventExecutionTiming timing);
}
