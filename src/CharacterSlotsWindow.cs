/*
 * Binds the six equipment slots of the character window to the given player's storable component,
 * then calls Invalidate(false) on it once after all slots are attached.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class CharacterSlotsWindow : MonoBehaviour
{
    public ItemSlot HeadSlot;
    public ItemSlot ChestSlot;
    public ItemSlot PantsSlot;
    public ItemSlot FeetSlot;
    public ItemSlot BackpackSlot;
    public ItemSlot HandSlot;

    private IStorable _storage;

    public void Init(GameObject player)
    {
        _storage = player.GetComponentByInterface<IStorable>();
        HeadSlot.SetStorage(_storage);
        ChestSlot.SetStorage(_storage);
        PantsSlot.SetStorage(_storage);
        FeetSlot.SetStorage(_storage);
        BackpackSlot.SetStorage(_storage);
        HandSlot.SetStorage(_storage);
        _storage.Invalidate(false);
    }
}
