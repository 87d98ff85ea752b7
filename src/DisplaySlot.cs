using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// A read-only slot: shows an item given to it, or its storage's item at SlotNumber.
/// </summary>
public class DisplaySlot : MonoBehaviour
{
    public int SlotNumber;
    public ItemSprite ItemSprite;

    public void Awake()
    {
        ItemSprite = ItemSprite ?? transform.GetComponentInChildrenDisabled<ItemSprite>();
    }

    public void SetItem(ItemInstance item)
    {
        ItemSprite.Item = item;
    }

    public void SetStorage(IStorable storage)
    {
        SetItem(storage.GetSlot(SlotNumber));
    }
}
