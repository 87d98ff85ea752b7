/*
 * Window for a vehicle's storage, with two tabs: equipment slots below the inventory start slot,
 * and a pooled list of inventory slots from that slot up to capacity. OnOpen binds every slot to
 * the target's IStorable and listens for its Invalidated event until OnClose. The tab methods
 * switch the visible container and set the storage's AutomoveRestriction to the matching slot
 * range.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class VehicleWindow : InteractionWindowBase, IInteractionWindow
{
    public enum ERoachWindowTab
    {
        Equipment,
        Inventory
    }

    private VehicleClientSimple _vehicle;
    private CanvasGroup _canvasGroup;
    private ItemSlot[] _slots;
    private IStorable _storage;
    private DisplaySlot[] _displaySlots;

    public Transform EquipmentContainer;
    public ERoachWindowTab CurrentTab;
    public Transform InventoryContainer;
    public Transform ItemSlotParent;
    private List<ItemSlot> _inventoryItemSlots;

    public GameObject ItemSlotPrefab;
    public Transform NoInventoryText;

    public Toggle EquipmentToggle;
    public Toggle InventoryToggle;

    public void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _slots = GetComponentsInChildren<ItemSlot>();
        _displaySlots = GetComponentsInChildren<DisplaySlot>();
        // The window stays invisible until OnOpen.
        _canvasGroup.alpha = 0f;

    }

    public override void OnClose()
    {
        _canvasGroup.alpha = 0f;
        if (_storage != null)
        {
            _storage.Invalidated -= StorableOnInvalidated;
        }
    }

    public override void OnOpen(GameObject target)
    {
        _vehicle = target.GetComponent<VehicleClientSimple>();
        _canvasGroup.alpha = 1;

        _storage = target.GetComponentByInterface<IStorable>();
        _storage.Invalidated += StorableOnInvalidated;
            
        for (int i = 0; i < _slots.Length; i++)
        {
            _slots[i].SetStorage(_storage);
        }
        for (int i = 0; i < _displaySlots.Length; i++)
        {
            _displaySlots[i].SetStorage(_storage);
        }
        // Slots are bound before the storage is invalidated and the inventory list rebuilt, and
        // the equipment tab is always the one shown on open.
        _storage.Invalidate(false);
        RefreshInventory();

        EquipmentToggle.isOn = true;
        OpenEquipment();
    }

    void StorableOnInvalidated(IStorable sender, System.EventArgs eventArgs)
    {
        // Rebinds the display slots to the same storage whenever it reports a change.
        for (int i = 0; i < _displaySlots.Length; i++) {
            _displaySlots[i].SetStorage(_storage);
        }
    }

    public void ApplyPaint()
    {
        _vehicle.ApplyPaint();
    }

    public void OpenInventory()
    {
        // Restricts automatic moves to slots from the inventory start upward.
        _storage.AutomoveRestriction = new Pathfinding.Int2(_storage.GetInventoryStartingSlot(), int.MaxValue);
        // The empty-inventory text shows when capacity does not exceed the start slot, for example
        // capacity 8 with start 8.
        NoInventoryText.gameObject.SetActive(_storage.Capacity <= _storage.GetInventoryStartingSlot());
        EquipmentContainer.gameObject.SetActive(false);
        InventoryContainer.gameObject.SetActive(true);
        RefreshInventory();
    }

    void RefreshInventory()
    {
        if (_inventoryItemSlots == null)
            _inventoryItemSlots = new List<ItemSlot>();
        var capacity = _storage.Capacity;
        var inventoryStart = _storage.GetInventoryStartingSlot();
        // The pool index is offset from the storage slot: with start 8 and capacity 20, storage
        // slots 8 to 19 use pool entries 0 to 11, named ItemSlot008 to ItemSlot019.
        for (int i = inventoryStart; i < capacity; i++)
        {
            int index = i - inventoryStart;
                
            ItemSlot slot;
            if (index < _inventoryItemSlots.Count)
            {
                slot = _inventoryItemSlots[index];
            }
            else
            {
                GameObject go = GameObject.Instantiate(ItemSlotPrefab);
                go.transform.SetParent(ItemSlotParent);
                slot = go.GetComponent<ItemSlot>();
                _inventoryItemSlots.Add(slot);
            }
            slot.name= "ItemSlot" + i.ToString("000");
            slot.SetStorage(_storage);
            slot.SlotNumber = i;
            slot.gameObject.SetActive(true);
            // Invokes the slot's invalidation handler directly, with nulls, after rebinding it.
            slot.Inventory_Invalidated(null, null);
        }
        // Hides pool entries past the used count; Max keeps the start at 0 when capacity is below
        // the start slot, which hides them all.
        for (int index = Mathf.Max(0, capacity - inventoryStart); index < _inventoryItemSlots.Count; index++)
        {
            _inventoryItemSlots[index].gameObject.SetActive(false);
        }
    }

    public void OpenEquipment()
    {
        // The equipment range ends one below the inventory start slot.
        _storage.AutomoveRestriction = new Pathfinding.Int2(0, _storage.GetInventoryStartingSlot() - 1);
        InventoryContainer.gameObject.SetActive(false);
        EquipmentContainer.gameObject.SetActive(true);
    }
}
