/*
 * Drop target that hands any ItemSlot dropped on it to a storage, letting that storage place the
 * item in a free slot between the set bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemDragRedirect : MonoBehaviour, IDropHandler
{
    private Assets.Scripts.Core.IStorable _redirect;
    private int _minSlot;
    /// <summary>
    /// 9999 serves as the upper bound when no maximum is given.
    /// </summary>
    private int _maxSlot = 9999;

    public void SetData(Assets.Scripts.Core.IStorable storage, int minSlot = 0, int maxSlot = 9999)
    {
        _redirect = storage;
        _minSlot = minSlot;
        _maxSlot = maxSlot;
    }

    public void OnDrop(PointerEventData eventData)
    {
        // The Equals(null) test also rejects a storage that reports itself equal to null, as a
        // destroyed Unity object does.
        if (eventData.pointerDrag == null || _redirect == null || _redirect.Equals(null))
        {
            return;
        }

        ItemSlot itemSlot = eventData.pointerDrag.GetComponent<ItemSlot>();
        if (itemSlot == null)
        {
            return;
        }
        // The dragged slot's storage and slot number become the source of the move.
        _redirect.AutoMoveItem(itemSlot.Storage, itemSlot.SlotNumber, _minSlot, _maxSlot);
    }
}
