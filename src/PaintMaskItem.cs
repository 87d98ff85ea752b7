/*
 * Defines an item that applies a named mask to the wearer's paintable mesh while it is held in a
 * gear slot. EquipProxy creates the slot's gear state, looks up the player's IPaintableMeshManager
 * and applies _mask. UnEquipProxy reads that state, resets the default mask and destroys the
 * state. The item shares PaintItemEquippedState with PaintItem, does nothing on owner or server,
 * never stacks, and serializes only its name, icon and world prefab strings.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class PaintMaskItem : BaseItem<PaintMaskItem, PaintItemEquippedState>, INetSerialiable<EItemStateType>, IItem
{
    /// <summary>
    /// Mask name passed to SetMask; it is null until Mask is called.
    /// </summary>
    private string _mask;
    /// <summary>
    /// Slot reported by GetSlotType. It defaults to ESlotType.RoachPaintMask and can be changed
    /// with SlotType.
    /// </summary>
    private ESlotType _slotType = ESlotType.RoachPaintMask;


    public PaintMaskItem(int itemId, string name, string iconName, string groundPrefabName)
    {
        ItemId = itemId;
        NameKey = name;
        IconName = iconName;
        GroundPrefabName = groundPrefabName;
        // GroundPrefabName ends as WorldItem whatever groundPrefabName is passed.
        GroundPrefabName = "WorldItem";
        SetDescriptiveCategory("Items/Categories/Paint Mask");
        SetDescriptionTag("Items/Descriptions/Generic Paint Mask");
    }

    public PaintMaskItem SlotType(ESlotType type)
    {
        _slotType = type;
        return this;   
    }

    public PaintMaskItem Mask(string mask)
    {
        _mask = mask;
        return this;
    }

    public void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
    }

    public void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
    }
    
    public void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        // Only gear-slot equips touch the mesh. UnEquipProxy skips the same case, keeping state
        // creation and destruction paired.
        if (!gearSlot)
            return;

        var state = CreateEquippedGearState(player, slotNumber);
        
        state.MeshManager = player.GetComponentByInterface<IPaintableMeshManager>();
        // Unlike paint, the mask call takes no slot, so slotNumber only keys the stored state.
        state.MeshManager.SetMask(_mask);
    }

    public void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;

        var state = EquippedGearState(player, slotNumber);
        // Resets the mesh to its default mask before the state is discarded.
        state.MeshManager.SetDefaultMask();
        DestroyEquippedGearState(player, slotNumber);
    }

    public void EquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
    {
    }

    public void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
    {
    }

    public string GetWorldPrefabName()
    {
        return GroundPrefabName;
    }

    public override bool IsUnique()
    {
        return false;
    }

    public override bool StacksWith(IItem item)
    {
        return false;
    }

    /// <summary>
    /// Writes owner-state strings only, in the order ReadFromStream reads them. The mask and slot
    /// type are not sent.
    /// </summary>
    public void WriteToStream(uLink.BitStream stream, EItemStateType type)
    {
        if (type == EItemStateType.StateOwner)
        {
            stream.Write(NameKey);
            stream.Write(IconName);
            stream.Write(GroundPrefabName);
        }
    }

    public void ReadFromStream(uLink.BitStream stream, EItemStateType type)
    {
        if (type == EItemStateType.StateOwner)
        {
            NameKey = stream.Read<string>();
            IconName = stream.Read<string>();
            GroundPrefabName = stream.Read<string>();
        }
    }

    public override string GetNameKey()
    {
        return NameKey;
    }

    public override string GetIconName()
    {
        return IconName;
    }

    /// <summary>
    /// The explicit IItem members forward to the inherited base members.
    /// </summary>
    List<EToolTipPanel> IItem.GetToolTipLayout()
    {
        return GetToolTipLayout();
    }

    float IItem.GetWeight()
    {
        return GetWeight();
    }

    public override EEquipType GetEquipType()
    {
        return EEquipType.Equipable;
    }

    public ESlotType GetSlotType()
    {
        return _slotType;
    }

    string IItem.GetDescriptionTag()
    {
        return GetDescriptionTag();
    }

    int IItem.ItemId
    {
        get { return ItemId; }
        set { ItemId = value; }
    }

    int IItem.MaxStackSize
    {
        get { return MaxStackSize; }
    }

    List<EntityStatResourceTransition> IItem.ResourceTransitions
    {
        get { return ResourceTransitions; }
        set { ResourceTransitions = value; }
    }

    List<EntityStatEventTransition> IItem.EventTransitions
    {
        get { return EventTransitions; }
        set { EventTransitions = value; }
    }

    bool IItem.WillDropOnDeath
    {
        get { return WillDropOnDeath; }
    }
}
