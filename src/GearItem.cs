/*
 * Defines a wearable item set up through chained setters that record its effects, slot, mesh
 * attachment, body-part variant and material index. Equip and unequip run in three roles, each
 * acting only when called for a gear slot. Owner and proxy copies show or hide the attachment and
 * body-part mesh through the character's animation inputs. The server applies the stat effects on
 * equip and removes them on unequip. Each equip creates a per-slot state that the matching unequip
 * reads back and then destroys. Only the name key, icon name and ground prefab name are written to
 * the network.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Core;
using uLink;

public class GearItem: BaseItem<GearItem, GearItemEquippedState> , INetSerialiable<EItemStateType>, IItem
{
    private ECharacterMeshAttachment _meshAttachment;
    /// <summary>
    /// Nullable so that a body part is shown only when BodyPartItem has set both the part and the
    /// item.
    /// </summary>
    private ECharacterMeshBodyPart? _bodyPart;
    private ECharacterMeshBodyPartItem? _bodyPartItem;
    private int _materialIndex;
    /// <summary>
    /// The server applies each effect with factor 1 on equip and removes it on unequip.
    /// </summary>
    protected List<IEntityEffect> _entityEffects;
    private ESlotType _slotType;
    /// <summary>
    /// Cached tooltip text built from the effect descriptions.
    /// </summary>
    private LocalizedComplexString _effectsString;

    /// <summary>
    /// Starts with no effects and no mesh attachment. The equip paths treat None as nothing to
    /// show.
    /// </summary>
    public GearItem()
    {
        _entityEffects = new List<IEntityEffect>();
        _meshAttachment = ECharacterMeshAttachment.None;
    }


    /// <summary>
    /// Sets the generic gear description tag. Effects and visuals are added afterwards through the
    /// chained setters.
    /// </summary>
    public GearItem(int itemId, string nameKey, string iconName, string groundPrefabName)
    {
        _entityEffects = new List<IEntityEffect>();
        ItemId = itemId;
        NameKey = nameKey;
        IconName = iconName;
        GroundPrefabName = groundPrefabName;
        GroundPrefabName = "WorldItem";
        SetDescriptionTag("Items/Descriptions/Generic Gear");
    }

    /// <summary>
    /// Returns this so item definitions can chain calls, e.g. new
    /// GearItem(...).AddEffect(a).SlotType(s). Adding the same effect twice makes the server apply
    /// it twice.
    /// </summary>
    public GearItem AddEffect(IEntityEffect effect)
    {
        _entityEffects.Add(effect);
        return this;
    }

    public GearItem SlotType(ESlotType type)
    {
        _slotType = type;
        return this;
    }
    
    public GearItem BodyPartItem(ECharacterMeshBodyPart type, ECharacterMeshBodyPartItem item)
    {
        _bodyPart = type;
        _bodyPartItem = item;
        return this;
    }

    /// <summary>
    /// Returns the live list rather than a copy, so a caller's changes alter what later equips
    /// apply.
    /// </summary>
    public List<IEntityEffect> GetEffects()
    {
        return _entityEffects;
    }


    public GearItem MeshAttachment(ECharacterMeshAttachment attachment)
    {
        _meshAttachment = attachment;
        return this;
    }
    
    public GearItem MaterialVariant(int variant)
    {
        _materialIndex = variant;
        return this;
    }
    
    /// <summary>
    /// The state created here is looked up again by UnEquipOwner with the same slot number, so
    /// equip and unequip must be given matching slots.
    /// </summary>
    public void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;

        GearItemEquippedState state = CreateEquippedGearState(player, slotNumber);
        state.Character =  player.GetComponent<NetMovementServerPlayerOwned>();
        state.Animator = player.GetComponent<CharacterAnimationInputs>();
        state.CamPos = player.GetComponentInChildren<CamPosition>().gameObject.transform;
        state.PlayerStats = player.GetComponent<EntityStats>();
        
        if (_meshAttachment != ECharacterMeshAttachment.None)
            state.Animator.SetAttachmentVisible(_meshAttachment, true);
        
        // Both halves are set together in BodyPartItem, so they are normally either both present
        // or both absent.
        if (_bodyPart != null && _bodyPartItem != null)
            state.Animator.SetBodyPartVisible(_bodyPart.Value, _bodyPartItem.Value, true, _materialIndex);
    }

    /// <summary>
    /// Gear does no per-frame work in any role.
    /// </summary>
    public void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input,
        int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;

        // Hiding uses the same part, item and material index as equip, so the same mesh variant is
        // turned off.
        GearItemEquippedState state = EquippedGearState(player, slotNumber);
        if (_bodyPart != null && _bodyPartItem != null)
            state.Animator.SetBodyPartVisible(_bodyPart.Value, _bodyPartItem.Value, false, _materialIndex);

        if (_meshAttachment != ECharacterMeshAttachment.None)
            state.Animator.SetAttachmentVisible(_meshAttachment, false);

        // The state is destroyed only after the meshes are hidden, because the animator is reached
        // through it.
        DestroyEquippedGearState(player, slotNumber);
    }

    /// <summary>
    /// Same visual setup as EquipOwner, run for a remotely controlled copy of the character.
    /// </summary>
    public void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;
        
        GearItemEquippedState state = CreateEquippedGearState(player, slotNumber);
        state.Character =  player.GetComponent<NetMovementServerPlayerOwned>();
        state.Animator = player.GetComponent<CharacterAnimationInputs>();
        state.CamPos = player.GetComponentInChildren<CamPosition>().gameObject.transform;
        state.PlayerStats = player.GetComponent<EntityStats>();
        
        if (_meshAttachment != ECharacterMeshAttachment.None)
            state.Animator.SetAttachmentVisible(_meshAttachment, true);
        
        if (_bodyPart != null && _bodyPartItem != null)
            state.Animator.SetBodyPartVisible(_bodyPart.Value, _bodyPartItem.Value, true, _materialIndex);
    }

    public void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;
        GearItemEquippedState state = EquippedGearState(player, slotNumber);

        if (_meshAttachment !=  ECharacterMeshAttachment.None)
            state.Animator.SetAttachmentVisible(_meshAttachment, false);
        
        DestroyEquippedGearState(player, slotNumber);
        
        if (_bodyPart != null && _bodyPartItem != null)
            state.Animator.SetBodyPartVisible(_bodyPart.Value, _bodyPartItem.Value, false, _materialIndex);
    }

    /// <summary>
    /// The server sets no animator and touches no meshes. It only applies each effect to the
    /// wearer's EntityStats, with hitbox None and factor 1.
    /// </summary>
    public void EquipServer(EquippedHandlerServer player,  int slotNumber, bool gearSlot = false)
    {
        if (!gearSlot)
            return;
        
        GearItemEquippedState state = CreateEquippedGearState(player, slotNumber);
        state.Character = player.GetComponent<NetMovementServerPlayerOwned>();
        state.CamPos = player.GetComponentInChildren<CamPosition>().gameObject.transform;
        state.PlayerStats = player.GetComponent<EntityStats>();

        for (int i = 0; i < _entityEffects.Count; i++)
            _entityEffects[i].Apply(state.PlayerStats, EHitboxItem.None, 1);
    }

    public void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, 
        bool gearSlot = false)
    {
    }

    public void UnEquipServer(EquippedHandlerServer player, int slotNumber, 
        bool gearSlot = false)
    {
        if (!gearSlot)
            return;
        GearItemEquippedState state = EquippedGearState(player, slotNumber);

        // Removes the effects through the stats reference saved at equip, then drops the slot
        // state.
        for (int i = 0; i < _entityEffects.Count; i++)
            _entityEffects[i].Remove(state.PlayerStats, EHitboxItem.None);
        DestroyEquippedGearState(player, slotNumber);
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
    /// Answers false for any item, so no two gear items stack.
    /// </summary>
    public override bool StacksWith(IItem item)
    {
        return false;
    }

    /// <summary>
    /// Only the BaseItem state type carries data, and other types write nothing. ReadFromStream
    /// must read the three strings back in this same order.
    /// </summary>
    public void WriteToStream(BitStream stream, EItemStateType type)
    {
        if (type == EItemStateType.BaseItem)
        {
            stream.Write<string>(NameKey);
            stream.Write<string>(IconName);
            stream.Write<string>(GroundPrefabName);
        }

    }

    public void ReadFromStream(BitStream stream, EItemStateType type)
    {
        if (type == EItemStateType.BaseItem)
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

    public override EEquipType GetEquipType()
    {
        return EEquipType.Equipable;
    }

    public ESlotType GetSlotType()
    {
        return _slotType;
    }
    
    /// <summary>
    /// Builds one line per effect description, each ending in a newline, and keeps the result in
    /// _effectsString.
    /// </summary>
    public override string GetEffectsString()
    {
        if (!_effectsString.Valid || !String.IsNullOrEmpty(_effectsString.String))
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < _entityEffects.Count; i++)
            {
                builder.AppendFormat("{0}\n", _entityEffects[i].GetDescriptionString());
            }

            _effectsString = new LocalizedComplexString(builder.ToString());
        }
        return _effectsString.String;     
    }

    public override string GetClassTag()
    {
        return "Tooltips/Gear Item";
    }
    
    
    /// <summary>
    /// These explicit IItem members forward to the base class values and add no behaviour of their
    /// own.
    /// </summary>
    List<EToolTipPanel> IItem.GetToolTipLayout()
    {
        return GetToolTipLayout();
    }

    float IItem.GetWeight()
    {
        return GetWeight();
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

    int IItem.MaxStackSize { get { return MaxStackSize; } }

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

    bool IItem.WillDropOnDeath { get { return WillDropOnDeath; } }
}
