/*
 * Defines a stackable resource that carries a list of entity effects and chemical data for its
 * tooltip. Both constructors set the same defaults: world prefab, chemical-formula panel,
 * description and category tags, and drop on death. The parameterless constructor leaves id, name
 * and icon at their defaults. Fluent setters fill the effects, unit, chemical name and formula,
 * which the tooltip getters return as stored. Every equip hook is empty, a resource stacks with
 * any item of the same ItemId, and GetEffectsString builds and caches a text list from the
 * effects.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Core;
using uLink;

using UnityEngine;

internal class ResourceItem : BaseItem<ResourceItem, object>, INetSerialiable<EItemStateType>, IItem, ITooltipChemicalFormulaProvider 
{
    /// <summary>
    /// Effects this resource carries. The field is protected so derived items can read it, and
    /// GetEffects returns this same list.
    /// </summary>
    protected List<IEntityEffect> _entityEffects;

    /// <summary>
    /// Text built from the effects by GetEffectsString and cached here.
    /// </summary>
    private LocalizedComplexString _effectsString;

    /// <summary>
    /// Unit that GetMeasurementUnit shows as its enum name.
    /// </summary>
    private EResourceUnit _unit;

    private string _chemicalName;

    private string _molecularFormula;

    public ResourceItem()
    {
        _entityEffects = new List<IEntityEffect>();

        GroundPrefabName = "WorldItem";

        AddTooltipPanel(EToolTipPanel.ChemicalFormula);
        SetDescriptionTag("Items/Descriptions/Generic Resource");
        SetDescriptiveCategory("Items/Categories/Resource");

        SetWillDropOnDeath(true);
    }
    public ResourceItem(int itemId, string nameKey, string iconName)
    {
        ItemId = itemId;
        NameKey = nameKey;
        IconName = iconName;

        _entityEffects = new List<IEntityEffect>();

        GroundPrefabName = "WorldItem";
        
        AddTooltipPanel(EToolTipPanel.ChemicalFormula);
        SetDescriptionTag("Items/Descriptions/Generic Resource");
        SetDescriptiveCategory("Items/Categories/Resource");
        SetWillDropOnDeath(true);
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
    }

    public void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy EquippedHandler, int slotNumber, bool gearSlot = false)
    {
    }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
    {
    }

    /// <summary>
    /// Appends to the live list. Effects added after GetEffectsString has cached a non-empty string
    /// do not appear in that string.
    /// </summary>
    public ResourceItem AddEffect(IEntityEffect effect)
    {
        _entityEffects.Add(effect);
        return this;
    }

    public ResourceItem ResourceUnit(EResourceUnit unit)
    {
        _unit = unit;
        return this;
    }

    public ResourceItem ChemicalName(string name)
    {
        _chemicalName = name;
        return this;
    }

    public ResourceItem MolecularFormula(string formula)
    {
        _molecularFormula = formula;
        return this;
    }

    /// <summary>
    /// Returns the stored list itself, so any change the caller makes affects this item.
    /// </summary>
    public List<IEntityEffect> GetEffects()
    {
        return _entityEffects;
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
    /// Any item with the same ItemId stacks with this one, whatever its other data.
    /// </summary>
    public override bool StacksWith(IItem item)
    {
        return item.ItemId == ItemId;
    }

    /// <summary>
    /// Only owner-state data is written: name, icon and world prefab, which are read back in that
    /// order. Effects and chemical data are not sent.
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

    public override EEquipType GetEquipType()
    {
        return EEquipType.Equipable;
    }

    public override string GetEffectsString()
    {
        // Rebuilds when the cache is invalid or empty. Each effect adds its description and a
        // newline, so two effects give "first\nsecond\n". With no effects the result is empty, so
        // it is rebuilt on every call.
        if (!_effectsString.Valid||string.IsNullOrEmpty(_effectsString.String))
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _entityEffects.Count; i++)
            {
                sb.AppendFormat("{0}\n", _entityEffects[i].GetDescriptionString());
            }
            _effectsString = new LocalizedComplexString(sb.ToString());
        }
        return _effectsString.String;
    }

    public ESlotType GetSlotType()
    {
        // Resources always report no equipment slot type.
        return ESlotType.None;
    }

    public string GetChemicalName()
    {
        return _chemicalName;
    }

    public string GetMolecularFormula()
    {
        return _molecularFormula;
    }

    public string GetMeasurementUnit() 
    {
        // Converts the unit enum to its member name. If no unit was set, this is the name of the
        // enum's default value.
        return _unit.ToString();
    }

    public override string GetClassTag()
    {
        return "Tooltips/Resource Item";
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
