/*
 * Shows a storage's slots as a grid of pooled ItemSlot objects, and can toggle the player's own
 * workbench. Open subscribes to the storage's Invalidated event and, for the storage already
 * shown, only re-invalidates it and makes the window visible again. A new storage goes through
 * Rebuild, which hides every pooled slot and then reactivates or creates one per slot index from
 * StartAtSlot up to Capacity. Each slot watches the storage itself, so this window rebuilds only
 * when the capacity changes. Visibility is driven by the CanvasGroup alpha, not by deactivating
 * the GameObject.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;
using UnityEngine.UI;

public class InventoryWindow : Singleton<InventoryWindow>
{
	public ItemSlot ItemSlot;
	/// <summary>
	/// First storage slot index shown; slots below it are left out of this grid.
	/// </summary>
	public int StartAtSlot;

	public bool IsOpen;

    private IStorable _storage;
    private GridLayoutGroup _slotLayout;
	private CanvasGroup _canvasGroup;
	private Scrollbar _scrollbar;

	/// <summary>
	/// Pool of slot objects, reused across rebuilds and only ever grown.
	/// </summary>
	public List<GameObject> _itemSlots;
	/// <summary>
	/// Capacity at the last rebuild, compared on each Invalidated event to decide whether to
	/// rebuild.
	/// </summary>
	private int _currentCapacity;

	public void Start()
	{
		IsOpen = false;
		_slotLayout = GetComponentInChildren<GridLayoutGroup>();

		_canvasGroup = GetComponent<CanvasGroup>();
		_canvasGroup.alpha = 0;
		_scrollbar = GetComponentInChildren<Scrollbar>();

		_itemSlots = new List<GameObject>();
	}

	public void Close()
	{
		IsOpen = false;
        if (_storage != null)
        {
            // Only the handler is detached; _storage is kept so reopening the same storage skips
            // the rebuild.
            _storage.Invalidated -= StorageOnInvalidated;
        }

		if (!IsOpen)
		{
			_canvasGroup.alpha = 0;
		}
	}


    public void Open(GameObject target)
    {
		IsOpen = true;

        IStorable newStore = target.GetComponentByInterface<IStorable>();
        newStore.Invalidated += StorageOnInvalidated;

        // Same storage: the slots already point at it, so a refresh through Invalidate is enough.
        if (newStore == _storage)
        {
            _storage.Invalidate(false);
                
            _canvasGroup.alpha = 1;

            return;
        }

        Rebuild(newStore);
    }

    private void Rebuild(IStorable newStorage)
    {
        // Hiding every pooled slot first means that when capacity shrinks, the surplus slots stay
        // hidden.
        Reset();

        _storage = newStorage;
        _currentCapacity = _storage.Capacity;

        // With Capacity 30 and StartAtSlot 10, this fills pool entries 0 to 19 with slots 10 to
        // 29, named ItemSlot010 to ItemSlot029; a Capacity of StartAtSlot or less shows none.
        for (int i = _storage.Capacity, j = StartAtSlot; j < i ; j++)
        {
            var slot = j - StartAtSlot;

            GameObject obj;
            if (slot < _itemSlots.Count)
            {
                _itemSlots[slot].SetActive(true);
                obj = _itemSlots[slot];
            }
            else
            {
                obj = Instantiate(ItemSlot.gameObject);
                _itemSlots.Add(obj);
            }

            ItemSlot itemSlot = obj.GetComponent<ItemSlot>();
            itemSlot.name = ("ItemSlot" + j.ToString("000"));
            itemSlot.SetStorage(_storage);

            itemSlot.SlotNumber = j;
            obj.transform.SetParent(_slotLayout.transform);

            // Fills the slot from the storage at once; the handler ignores both arguments.
            itemSlot.Inventory_Invalidated(null,null);
        }

        _storage.Invalidate(false);

        _canvasGroup.alpha = 1;
        _scrollbar.value = 1;
    }


    private void StorageOnInvalidated(IStorable storable, EventArgs eventArgs)
    {
        // A change in slot count needs a new grid; other changes reach each ItemSlot through its
        // own subscription.
        if (storable.Capacity != _currentCapacity)
        {
            Rebuild(storable);
        }
    }

    private void Reset()
    {
        for (int i = 0; i < _itemSlots.Count; i++)
        {
            _itemSlots[i].SetActive(false);
        }
    }

	public void ToggleHandCraft()
	{
        var player = GameManager.Instance.FocusedPlayer;
        var hud = player.GetComponent<PlayerHudManager>();

        var bench = Singleton<UIReferenceTracker>.Instance.GetUiComponent<WorkbenchWindow>("WorkbenchWindow");
        var workbench = player.GetComponent<Workbench>();
        // Opens the player's own workbench unless it is the one already open, in which case it
        // closes. Other windows are closed only when opening (closing them first closed this one).
        if (!bench.IsOpen || bench.WorkBench != workbench)
        {
            hud.CloseAll();
            bench.Open(player);
            hud.InteractionWindowOpened(bench, _storage);
        }
        else
        {
            bench.Close();
        }
	}
}
