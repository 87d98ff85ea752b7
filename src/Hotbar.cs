/*
 * Builds a row of SlotCount item slots bound to the player's storage and moves a selection box
 * each frame to the slot the player has equipped.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class Hotbar : HurtMonoBehavior {
    public int SlotCount = 8;

    public ItemSlot ItemSlot;
    public GameObject SelectionBox;
    private Dictionary<int, ItemSlot> _slots;
    public GameObject ItemSlots;
    private int _selectedSlot = 0;


    private EquippedHandlerOwner _handler;

    public Sprite HotbarBackSprite;
    public float MouseWheelIncrementSize = 2f;

    public Vector3 UpPosition = new Vector3(0, 31, 0);

    public Vector3 DownPosition = new Vector3(0, -35, 0);

    public Image DownIndicator;

    public void InitPanel(GameObject player)
    {
        // Destroys the slots from any earlier call so that re-initialising does not duplicate
        // them; the first call only creates the dictionary.
        ClearSlots();
        var storage = player.GetComponentByInterface<IStorable>();

        _handler = player.GetComponent<EquippedHandlerOwner>();
        for (var i = 0; i < SlotCount; i++)
        {
            var panel = Instantiate(ItemSlot.gameObject);
            panel.name = "HotbarSlot" + i;
            var slot = panel.GetComponent<ItemSlot>();
            _slots[i] = slot;

            slot.SetStorage(storage);

            // Slot i displays storage index i, so the hotbar shows the first SlotCount storage
            // entries.
            slot.SlotNumber = i;
            panel.transform.SetParent(ItemSlots.transform);
            slot.gameObject.GetComponent<Image>().sprite = HotbarBackSprite;
        }
        UpdateSelected();
    }

    private void ClearSlots()
    {
        if (_slots == null)
        {
            _slots = new Dictionary<int, ItemSlot>();
            return;
        }

        foreach (var slot in _slots.Values)
        {
            Destroy(slot.gameObject);
        }

        _slots.Clear();
    }

    public void Update()
    {
        UpdateSelected();
    }

    private void UpdateSelected()
    {
        // Skips the update while there is no player; _handler is only set once InitPanel has run.
        if (!GameManager.HasPlayer())
        {
            return;
        }
        var selected = _handler.GetEquippedSlotNumber();

        _selectedSlot = selected;
        // Each slot steps the box by 66 units: slot 0 gives x = -231 and slot 7 gives x = 231.
        var target = new Vector3(-231 + (66 * _selectedSlot), 0, 0);
        SelectionBox.transform.localPosition = target;
    }
}
