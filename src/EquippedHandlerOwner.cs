/*
 * Applies equips on the controlling client by passing each equip, unequip and frame update to the
 * item's Owner hooks, with the flag true for gear and false for the hotbar item. It also takes the
 * server's aux byte for the equipped item.
 */
using UnityEngine;
using uLink;

public class EquippedHandlerOwner : EquippedHandlerBase {

    public EquippedHandlerOwner()
    {
    }

	public override void EquipGear (int slotNumber, ItemInstance instance)
	{
		// Unequips first so the old piece gets its unequip hook before it is replaced.
		UnEquipGear(slotNumber);
		_equippedGear[slotNumber] = instance;
		instance.Item.EquipOwner(this, slotNumber, true);
    }
	

	public override void UnEquipGear (int slotNumber)
	{
		if(_equippedGear[slotNumber] != null) {
			_equippedGear[slotNumber].Item.UnEquipOwner(this, slotNumber, true);
			_equippedGear[slotNumber] = null;
		}

	}

    public override void EquipItem(int slotNumber, ItemInstance instance, byte sessionid)
	{
		UnEquipItem(slotNumber);
		_equippedItem = instance;
		_currentSlot = slotNumber;
        _equippedItem.Item.EquipOwner(this, slotNumber, false);

        EquipSessionId = sessionid;
		
	}
	
	public override void UpdateEquiptment(float timeDelta, ref InputControls controls)
	{
		if(_equippedItem != null) {
            _equippedItem.Item.UpdateEqippedOwner(timeDelta, _equippedItem, this, ref controls, _currentSlot, false);
		}
	}
	
	public override void UnEquipItem(int slotNumber)
	{
		if(_equippedItem != null) {
            _equippedItem.Item.UnEquipOwner(this, slotNumber, false);
		}
        // Cleared even when nothing was equipped, and the slot is still recorded as the current
        // one.
        _equippedItem = null;
        _currentSlot = slotNumber;
	}
	
	public int GetEquippedSlotNumber() {
		return _currentSlot;
	}

	[uLink.RPC]
	void AuxUpdateClient(byte data) {
		// Only clients apply the aux byte; the server already holds the value it sent.
		if(uLink.Network.isServer)
			return;

		if(_equippedItem != null) {
			_equippedItem.AuxData = data;
		}
	}
}
