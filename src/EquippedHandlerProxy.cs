/*
 * Mirrors equips for an entity seen by other players by calling the item's Proxy hooks. Unlike the
 * owner path, the per-frame update gets no input controls.
 */
using UnityEngine;
using uLink;

public class EquippedHandlerProxy : EquippedHandlerBase {

    public EquippedHandlerProxy()
    {
    }

	public override void EquipGear (int slotNumber, ItemInstance instance)
	{
		UnEquipGear(slotNumber);
		_equippedGear[slotNumber] = instance;
		instance.Item.EquipProxy(this, slotNumber, true);
	}

	public override void UnEquipGear (int slotNumber)
	{
		if(_equippedGear[slotNumber] != null) {
			_equippedGear[slotNumber].Item.UnEquipProxy(this, slotNumber, true);
			_equippedGear[slotNumber] = null;
		}
		
	}

	#region ItemEquipHandlerBase implementation

	public override void UpdateEquiptment(float timeDelta, ref InputControls controls)
	{
        if (_equippedItem != null)
		{
            _equippedItem.Item.UpdateEqippedProxy(timeDelta, _equippedItem, this, _currentSlot, false);
		}
	}
	
	public override void UnEquipItem(int slotNumber)
	{
        if (_equippedItem != null)
		{
            _equippedItem.Item.UnEquipProxy(this, slotNumber, false);
			// Only cleared inside the check, so the slot still updates when nothing was equipped.
			_equippedItem = null;
		}
        _currentSlot = slotNumber;
	}
	
	public int GetEquippedSlotNumber() {
		return _currentSlot;
	}

	public override void EquipItem (int slotNumber, ItemInstance instance, byte sessionId)
	{
		UnEquipItem(slotNumber);
        EquipSessionId = sessionId;
        _equippedItem = instance;

        _currentSlot = slotNumber;
        _equippedItem.Item.EquipProxy(this, slotNumber, false);
	}

	#endregion
}
