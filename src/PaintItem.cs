/*
 * Defines a paint item that recolours one paint slot of the wearer's mesh while it sits in a gear
 * slot. Only the proxy path acts. EquipProxy creates per-slot gear state, finds the player's
 * IPaintableMeshManager and sets the colour, and UnEquipProxy restores that slot's default colour
 * before destroying the state, so the two must run as a pair for the same slotNumber. Owner and
 * server hooks do nothing, paint never stacks, and only the name, icon and world prefab strings
 * are serialized.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class PaintItem : BaseItem<PaintItem, PaintItemEquippedState>, INetSerialiable<EItemStateType>, IItem, ITooltipColorProvider
{
    /// <summary>
    /// Colour pushed to the mesh manager. It is set through Color and exposed to tooltips through
    /// GetColor.
    /// </summary>
    private Color _color;
    /// <summary>
    /// Slot reported by GetSlotType. It defaults to paint and can be changed with SlotType.
    /// </summary>
    private ESlotType _slotType = ESlotType.Paint;

    public PaintItem(int itemId, string name, string iconName, string groundPrefabName)
    {
        ItemId = itemId;
        NameKey = name;
        IconName = iconName;
        GroundPrefabName = groundPrefabName;
        // GroundPrefabName ends as WorldItem whatever groundPrefabName is passed.
        GroundPrefabName = "WorldItem";
        AddTooltipPanel(EToolTipPanel.Color);
        SetDescriptiveCategory("Items/Categories/Paint");
    }

    public PaintItem SlotType(ESlotType type)
    {
        _slotType = type;
        return this;
    }

    public PaintItem Color(Color color)
    {
        _color = color;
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
        // Non-gear equips create no state, which is why UnEquipProxy returns early in the same
        // case.
        if (!gearSlot)
            return;

        var state = CreateEquippedGearState(player, slotNumber);
        
        state.MeshManager = player.GetComponentByInterface<IPaintableMeshManager>();
        // slotNumber selects which paint slot of the mesh receives the colour.
        state.MeshManager.SetPaintColorSlot(_color, slotNumber);
    }

    public void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;

        // Reads the state that EquipProxy stored for this slot, so this must follow a gear-slot
        // EquipProxy.
        var state = EquippedGearState(player, slotNumber);
        state.MeshManager.SetPaintColorSlotDefault(slotNumber);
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

    /// <summary>
    /// Paint never merges into a stack, even with an identical item.
    /// </summary>
    public override bool StacksWith(IItem item)
    {
        return false;
    }

    /// <summary>
    /// Writes owner-state data only, and ReadFromStream must read the same three strings in the
    /// same order. _color and _slotType are not part of the stream.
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

    public Color GetColor()
    {
        return _color;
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
