using System.Collections.Generic;
using Assets.Scripts.Core;

/// <summary>
/// The player's storage: slots 0-7 are the hotbar, 8-14 the gear slots (numbered as their
/// ESlotType) and 15 on the backpack.
/// </summary>
public class PlayerInventory : Inventory
{
    public PlayerInventory()
    {
        SlotRestrictions = new Dictionary<int, ESlotType>
        {
            { 8, ESlotType.HeadSlot }, { 9, ESlotType.BodySlot }, { 10, ESlotType.LegSlot }, { 11, ESlotType.FeetSlot },
            { 12, ESlotType.ArmsSlot }, { 13, ESlotType.HandsSlot }, { 14, ESlotType.BackpackSlot }
        };
    }
}
