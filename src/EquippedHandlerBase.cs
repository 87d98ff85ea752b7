/*
 * Tracks which hotbar item and which gear pieces an entity has equipped, and leaves the equip,
 * unequip and per-frame update steps to subclasses for the owner, proxy and server views. Gear is
 * held in a dictionary keyed by the slot numbers listed in EquiptmentSlots, so subclasses can read
 * and write each slot directly. OnNetInstantiate clears all of this state when an entity is
 * instantiated on the network. SetEquipOverride blocks or re-enables equipping and then hands the
 * change to OnOverrideEquip.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Collections.Generic;
using uLink;
using SimpleJson;

public abstract class EquippedHandlerBase : NetworkEntityComponentBase
{
    /// <summary>
    /// Storage slot numbers that hold gear; each one becomes a key in the gear dictionaries.
    /// </summary>
    public int[] EquiptmentSlots;
    public object EquippedState;
    public Dictionary<int, object> EquippedGearState;
    protected ItemInstance _equippedItem;
	protected Dictionary<int, ItemInstance> _equippedGear;

	protected int _currentSlot = 0;

	public byte EquipSessionId = 0;
	
	// in some cases we need to override who gets equipped by taming etc... and block equipping
	protected bool _equipOverride = false;
	protected bool _gearOverride = false;

	public bool UsesEquippedItem = true; // eg. if it should not equip one of the 8 hotbar items.

	protected EquippedHandlerBase()
	{
		_equippedGear = new Dictionary<int, ItemInstance>();
		EquippedGearState = new Dictionary<int, object>();
	}

	public virtual void Awake() {
		// Adds a null entry for every gear slot, so that later reads by slot number find a key
		// instead of throwing KeyNotFoundException.
		CreateGearDictionary(_equippedGear);
    }
    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        EquipSessionId = 0;
        _currentSlot = 0;
        _equippedItem = null;
        // Only the slot values are set to null; the keys stay, so lookups by slot keep working
        // after the reset.
        for (int i = 0; i < EquiptmentSlots.Length; i++) {
            _equippedGear[EquiptmentSlots[i]] = null;
        }
		EquippedState = null;
        _equipOverride = false;
        _gearOverride = false;
        EquippedGearState.Clear();

    }

	protected Dictionary<int, ItemInstance> CreateGearDictionary(Dictionary<int, ItemInstance> gear) {
		gear.Clear();
		for(int i=0; i<EquiptmentSlots.Length; i++) {
			gear[EquiptmentSlots[i]] = null;
		}
		return gear;
	}

	public abstract void EquipGear(int slotType, ItemInstance instance);
	public abstract void UnEquipGear(int slotType);

	public abstract void EquipItem(int slotNumber, ItemInstance instance, byte sessionId);

	// The controller is allowed to modify the input controls. ANd yea... keep it that way.
	public abstract void UpdateEquiptment(float timeDelta, ref InputControls controls);
	public abstract void UnEquipItem(int slotNumber);


	public ItemInstance GetEquippedItem() {
		return _equippedItem;
	}


	public void AddEquipNetworkEvent(NetworkEvent newEvent, bool reliable=true) {
        // Tags the event with the session of the current equip, so it goes with the item that is
        // equipped now.
        newEvent.SessionId = EquipSessionId;
		networkManager.AddEvent(newEvent, reliable, -1);
	}

	public void SetEquipOverride(bool isOverriden, bool weaponOnly = true) {
		_equipOverride = isOverriden;
		// With weaponOnly true, only the hotbar item is blocked and the gear override keeps its
		// old value.
		if(!weaponOnly) {
			_gearOverride = isOverriden;
		}
		OnOverrideEquip(isOverriden, weaponOnly);
	}

	protected virtual void OnOverrideEquip(bool value, bool weaponOnly) {

	}
}
