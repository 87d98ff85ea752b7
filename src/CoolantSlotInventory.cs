/*
 * Inventory whose slot 0 only takes coolant-type items, set through the slot restriction table.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

public class CoolantSlotInventory : Inventory
{
    public CoolantSlotInventory()
    {
        SlotRestrictions = new Dictionary<int, ESlotType> { { 0, ESlotType.CoolantSlot } };
    }
}
