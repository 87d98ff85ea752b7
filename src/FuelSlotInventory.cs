/*
 * Inventory whose slot 0 only accepts fuel items, optionally filled with a starting stack when
 * spawned.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

public class FuelSlotInventory : Inventory
{
    public bool GiveStartingWood;

    public FuelSlotInventory()
    {
        SlotRestrictions = new Dictionary<int, ESlotType> { { 0, ESlotType.FuelSlot } };
    }

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Runs after base setup and puts a stack of 10 of item 21 straight into slot 0, replacing
        // whatever it held.
        if (GiveStartingWood)
        {
            Items[0] = new ItemInstance(Singleton<GlobalItemManager>.Instance.GetItem(21), 10);
        }
    }
}
