/*
 * Decides on the server what an entity should have equipped and sends that out as network events.
 * Input in Think and changes to storage (StorageInvalidated) set the pending hotbar item, the
 * pending slot and the pending gear, and they mark the state dirty. Notify then compares the
 * pending state with what was last sent and queues an equip or unequip event for each change. The
 * equipped state that is actually in use changes only through EquipItem and UnEquipItem.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class EquippedHandlerServer : EquippedHandlerBase
{
    //Storage for items we are allowed to equip

    //Limit equipping within storage bounds
    public int MinEquippableSlot = 0;
    /// <summary>
    /// Slots outside Min..Max are rejected by SelectSlotSafe, and the mouse wheel wraps inside this
    /// range.
    /// </summary>
    public int MaxEquippableSlot = 7; //Prevent equipping utility slot upwards

    private IStorable _storage;

    /// <summary>
    /// The hotbar item chosen but not yet applied; the "last" fields hold what was last sent.
    /// </summary>
    private ItemInstance _pendingEquippedItem;

    private ItemInstance _lastPendingEquippedItem;

    private int _pendingSlot = -1;
    private int _lastPendingSlot = -1;

    private readonly Dictionary<int, ItemInstance> _equippedGearPending;
    private readonly Dictionary<int, ItemInstance> _lastEquippedGearPending;

    private Transform camTransform;

    /// <summary>
    /// Counts from 0 to 199 and then wraps back to 0.
    /// </summary>
    private byte _nextSessionId = 0;
	private bool _dirtyEquip;

	// Use this for initialization

	public EquippedHandlerServer()
	{
		_equippedGearPending = new Dictionary<int, ItemInstance>();
		_lastEquippedGearPending = new Dictionary<int, ItemInstance>();
	}

	public override void Awake()
	{
		base.Awake();
		// Both pending dictionaries need a key for every gear slot before NotifyGearSlot indexes
		// them.
		CreateGearDictionary(_equippedGearPending);
		CreateGearDictionary(_lastEquippedGearPending);
		_storage = this.GetComponentByInterface<IStorable>();
		// Storage changes refresh the pending item and gear through StorageInvalidated.
		_storage.Invalidated += StorageInvalidated;
		_currentSlot = 0;
	}

	protected override void NetworkStart()
	{
		base.NetworkStart();
		//Try to find a camera
		CamPosition foundCam = GetComponentInChildren<CamPosition>();
		_pendingSlot = -1;
		_lastPendingSlot = -1;
		_pendingEquippedItem = null;
		_lastPendingEquippedItem = null;
		if (foundCam) camTransform = foundCam.gameObject.transform;

		// Forces one pass so a freshly started entity sends its current equip state.
		_dirtyEquip = true;
		Notify();
    }

	public IStorable GetStorage()
	{
		return _storage;
	}
	
	public void Notify() {
		// Nothing is sent unless some step set the dirty flag.
		if(_dirtyEquip) {
			NotifyEquippedItem();
			for(int i=0; i<EquiptmentSlots.Length; i++) {
				NotifyGearSlot(EquiptmentSlots[i]);
			}
			_dirtyEquip = false;
		}
    }

    public void OnDestroy()
    {
        UnEquipItem(_currentSlot);
    }

    private void NotifyEquippedItem()
    {
		// Entities that don't use a hotbar item never send item events; their gear still syncs.
		if (!UsesEquippedItem) return;
		//Are the pending equips the same as the last pending equips?
		if (_pendingEquippedItem != _lastPendingEquippedItem || _pendingSlot != _lastPendingSlot) {
			//Check if we have an item to equip
			ItemInstance predictEquippedItem = _pendingEquippedItem;
			if (predictEquippedItem != null) {
				//Send an equip event
				networkManager.AddEvent(new NetworkEventEquipItem
                {
				   EquippedItem = _pendingEquippedItem,
					SlotNumber = _pendingSlot,
					ExecutionTime = (networkManager.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset),
					ExecuteLate = true,
                    SessionId = _nextSessionId
				}, true, 1);
                // For example, 199 becomes 0.
                _nextSessionId = (byte)((_nextSessionId + 1) % 200);
            } else {
				//Send an unequip event
				networkManager.AddEvent(new NetworkEventUnequipItem
                {
					SlotNumber = _pendingSlot,
					ExecutionTime = (networkManager.EntityTime + Singleton<GameManager>.Instance.NetEventFutureTickOffset),
					ExecuteLate = true,
				}, true, 1);
			}
			
			//Record the equipping stats for next compare
			_lastPendingEquippedItem = _pendingEquippedItem;
			_lastPendingSlot = _pendingSlot;
		}
	}
	
	void NotifyGearSlot(int slotNumber) {
		// Only sends when the pending piece differs from the one last sent; a null piece sends an
		// unequip.
		if(_equippedGearPending[slotNumber] != _lastEquippedGearPending[slotNumber]) {
			if (_equippedGearPending[slotNumber] != null)
			{
				//Send an equip event
				networkManager.AddEvent(new NetworkEventEquipGear
                {
				    EquippedItem = _equippedGearPending[slotNumber],
					SlotNumber = slotNumber,
					ExecutionTime = -1,
					ExecuteLate = true
				}, true, slotNumber);
			} else {
				//Send an unequip event
				networkManager.AddEvent(new NetworkEventUnequipGear
                {
					SlotNumber = slotNumber,
					ExecutionTime = -1,
					ExecuteLate = true,
				}, true, slotNumber);
			}

			//Record the equipping stats for next compare
            _lastEquippedGearPending[slotNumber] = _equippedGearPending[slotNumber];
		}
	}

	/// <summary>
	/// Marks the current pending choice as already sent, so the next Notify sends no item event for
	/// it.
	/// </summary>
	public void PreNotify() {
		_lastPendingEquippedItem = _pendingEquippedItem;
		_lastPendingSlot = _pendingSlot;
	}
	
	public int GetEquippedSlotNumber() {
		return _currentSlot;
	}

	#region implemented functions

	
	public override void EquipGear (int slotNumber, ItemInstance instance)
	{
		UnEquipGear(slotNumber);
		_equippedGear[slotNumber] = instance;
		instance.Item.EquipServer(this, slotNumber, true);
    }
	

	public override void UnEquipGear (int slotNumber)
	{
		if(_equippedGear[slotNumber] != null) {
			_equippedGear[slotNumber].Item.UnEquipServer(this, slotNumber, true);
			_equippedGear[slotNumber] = null;
		}

	}
	
    public override void EquipItem(int slotNumber, ItemInstance instance, byte sessionId)
	{
		UnEquipItem(slotNumber);
		
        EquipSessionId = sessionId;
        // Takes the item from the storage slot and ignores the passed instance; an empty slot
        // leaves nothing equipped.
        _equippedItem = _storage.GetSlot(slotNumber);
		
		if (_equippedItem != null) {
			_currentSlot = slotNumber;
            _equippedItem.Item.EquipServer(this, slotNumber, false);
		}
	}
	
	public override void UpdateEquiptment(float timeDelta, ref InputControls controls)
	{
		Think(timeDelta, ref controls);
	}
	
	public override void UnEquipItem(int slotNumber)
	{
		if(_equippedItem != null) {
            _equippedItem.Item.UnEquipServer(this, slotNumber, false);
		}

		_dirtyEquip = true;
		_equippedItem = null;
		_currentSlot = slotNumber;
    }

	#endregion

	new public void Think(float tickSize, ref InputControls input)
	{
		// Still calls Notify so gear changes go out.
		if(!UsesEquippedItem) {
			Notify();
			return;
		}

		if(!_equipOverride) {
			// Hotbar buttons 1 to 8 map to slots 0 to 7, and the first one pressed wins.
			for(int i=0; i<8; i++) {
				if(input.GetHotbarButton(i+1)) {
					SelectSlotSafe(i);
					break;
				}
			}
			if(input.MouseWheelDown) {
				IncrementSlot();
			}
			
			if(input.MouseWheelUp) {
				DecrementSlot();
			}
			
			if(input.DropItem && _pendingEquippedItem != null) {
				// Drops whatever is in the pending slot, toward where the camera faces.
				_storage.DropSlot(_pendingSlot, transform.position, camTransform.TransformDirection(Vector3.forward));
			}
		}

		// The equipped item keeps updating while input is blocked by the override.
		if(_equippedItem != null) {
			_equippedItem.Item.UpdateEqippedServer(tickSize, _equippedItem, this, ref input, _currentSlot, false);
		}

		Notify();
	}

	void StorageInvalidated(IStorable storable, System.EventArgs e) {
		// Until a slot has been chosen there is nothing to refresh, and this covers gear too.
		if(UsesEquippedItem && _pendingSlot == -1) {
			return;
		}

		// Reloads the item in the pending slot, so a moved or used-up item updates what gets sent.
		if(!_equipOverride && UsesEquippedItem) {
			ItemInstance equipped = _storage.GetSlot(_pendingSlot);
			if(equipped != _pendingEquippedItem ) {
				_pendingEquippedItem = equipped;
				_dirtyEquip = true;
			}
		}

		if(!_gearOverride ) {
			UpdatePendingGear();
		}
		
		Notify();
	}

	void UpdatePendingGear() {
		for(int i=0; i<EquiptmentSlots.Length; i++) {
			ItemInstance item = _storage.GetSlot(EquiptmentSlots[i]);
			if(item != _equippedGearPending[EquiptmentSlots[i]]) {
				_equippedGearPending[EquiptmentSlots[i]] = item;
				_dirtyEquip = true;
			}
		}
	}

	public void SelectSlotSafe(int slotNumber) {
		// Ignores a reselect of the slot whose item is already pending, and any slot out of range.
		if ((_pendingEquippedItem != null && _pendingSlot == slotNumber) || 
			(slotNumber < MinEquippableSlot || slotNumber > MaxEquippableSlot)) return;
		ItemInstance item = _storage.GetSlot(slotNumber);
		_dirtyEquip = true;
        // An empty slot is still chosen, with no item, so the wheel can move on from it.
        if (item == null) {
            UnequipCurrent();
            _pendingSlot = slotNumber;
        }
        else {
		    SelectSlot(slotNumber);    
        }
    }
	
	void SelectSlot(int slotNumber)
	{
		if (_pendingSlot == slotNumber && _pendingEquippedItem != null) return;
		
		UnequipCurrent();
		_pendingEquippedItem = _storage.GetSlot(slotNumber);
		_pendingSlot = (byte)slotNumber;
    }

	void IncrementSlot()
    {
        // With Min 0 and Max 7, wrapCount is 8, and moving up from slot 7 gives 8, which wraps to
        // 0.
        byte wrapCount = (byte)(MaxEquippableSlot - MinEquippableSlot + 1);
        byte wrappedSlot = (byte)(_pendingSlot + 1);
        wrappedSlot = (byte)((wrappedSlot > MaxEquippableSlot) ? wrappedSlot-wrapCount : wrappedSlot);
        SelectSlotSafe(wrappedSlot);
	}

	void DecrementSlot()
    {
        // Moving down from 0 gives -1, which becomes -1 + 8 = 7.
        int wrapCount = (MaxEquippableSlot - MinEquippableSlot + 1);
        int wrappedSlot = (_pendingSlot-1);
        wrappedSlot = ((wrappedSlot <MinEquippableSlot) ? wrappedSlot + wrapCount : wrappedSlot);
        SelectSlotSafe(wrappedSlot);
	}


	void UnequipCurrent()
	{
        _pendingEquippedItem = null;
		_dirtyEquip = true;
	}
	
	public void AuxSync() {
		// Sends 0 when nothing is equipped.
		this.RPC("AuxUpdateClient", uLink.RPCMode.Owner, _equippedItem == null ? (byte)0 : _equippedItem.AuxData);
	}

	protected override void OnOverrideEquip(bool value, bool weaponOnly) {

		// Lifting the override reloads gear from storage; setting it clears all pending gear, so
		// Notify sends unequips.
		if(!weaponOnly) {
			if(!value) {
				UpdatePendingGear();
			} else {
				//set gear to be unequipped
				for(int i = 0; i<EquiptmentSlots.Length; i++) {
					_equippedGearPending[EquiptmentSlots[i]] = null;
				}
				_dirtyEquip = true;
			}
		}

		// Lifting the override selects the current slot again; setting it clears the pending item.
		if(!value) {
			SelectSlotSafe(_currentSlot);
		} else {
			UnequipCurrent();
		}
	}
}
