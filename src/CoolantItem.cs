/*
 * Describes a coolant as data only: a chemical name, molecular formula, measurement unit, coolant
 * speed and temperature, plus a list of entity effects, all set through chained setters after
 * construction. Every equip hook is empty, so holding it does nothing, and it reports CoolantSlot
 * as its slot. Stacks form by ItemId alone, only the name key, icon and ground prefab travel over
 * the network, and the explicit IItem members forward to the base item's values.
 */
using System.Collections.Generic;
using System.Text;
using uLink;
using UnityEngine;
using System;
using Assets.Scripts.Core;

/// <summary>
/// Basic implementation of a coolant item.
/// </summary>
public class CoolantItem : BaseItem<CoolantItem, object>, ICoolantItem, IItem
{
    protected List<IEntityEffect> _entityEffects;
    /// <summary>
    /// Cached effects text built by GetEffectsString.
    /// </summary>
    private LocalizedComplexString _effectsString;
    private EResourceUnit _unit;
    private string _chemicalName;
    private string _molecularFormula;
    /// <summary>
    /// Defaults used when SetCoolantSpeed or SetCoolantTemp is never called.
    /// </summary>
    private float _coolantSpeed = 0.2f;
    private float _coolantTemp = 500f;

    /// <summary>
    /// Creates only the effects list; identity, tooltip panel and description tags stay unset.
    /// </summary>
    public CoolantItem() {
        _entityEffects = new List<IEntityEffect>();
    }

    public CoolantItem(int itemId, string nameKey, string iconName)
    {
        _entityEffects = new List<IEntityEffect>();
        ItemId = itemId;
        NameKey = nameKey;
        IconName = iconName;
        // Every coolant uses the WorldItem prefab on the ground unless ReadFromStream overwrites
        // it.
        GroundPrefabName = "WorldItem";
        AddTooltipPanel(EToolTipPanel.Coolant);        
        SetDescriptionTag("Items/Descriptions/Generic Coolant");
        SetDescriptiveCategory("Items/Categories/Coolant");
    }

    #region Equip

    /// <summary>
    /// All nine hooks are empty, for server, owner and proxy alike.
    /// </summary>
    public void EquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false) { }

    public void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false) { }

    public void UnEquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false) { }

    public void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
    {
    }

    public void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false) { }

    public void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false) { }

    public void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false) { }

    public void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy EquippedHandler, int slotNumber, bool gearSlot = false) { }

    public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false) { }

    #endregion

    /// <summary>
    /// Appends without checking for duplicates. Effects should be added before GetEffectsString
    /// first runs, since a non-empty cached string is never rebuilt.
    /// </summary>
    public CoolantItem AddEffect(IEntityEffect effect) {
        _entityEffects.Add(effect);
        return this;
    }

    /// <summary>
    /// Sets the unit of measurement for this resource e.g. 'dm³'/'L', 'cm³', 'm³'
    /// </summary>
    public CoolantItem SetFuelUnit(EResourceUnit unit) {
        _unit = unit;
        return this;
    }

    /// <summary>
    /// Sets the ACTUAL PHYSICAL EXISTING name for this specific coolant. 
    /// e.g. 'Unleaded 93 Octane', 'Pentaborone-9'
    /// </summary>
    public CoolantItem SetChemicalName(string name) {
        _chemicalName = name;
        return this;
    }

    /// <summary>
    /// Sets the molecular formula for this type of coolant. e.g. 'H2O' or 'CH3SO'
    /// </summary>
    public CoolantItem SetMolecularFormula(string formula) {
        _molecularFormula = formula;
        return this;
    }

    public CoolantItem SetCoolantSpeed(float coolantSpeed) {
        _coolantSpeed = coolantSpeed;
        return this;
    }

    public CoolantItem SetCoolantTemp(float coolantTemp) {
        _coolantTemp = coolantTemp;
        return this;
    }

    /// <summary>
    /// Returns the live list, so changes a caller makes alter this item's effects.
    /// </summary>
    public List<IEntityEffect> GetEffects() {
        return _entityEffects;
    }

    public string GetWorldPrefabName() {
        return GroundPrefabName;
    }

    public override bool IsUnique() {
        return false;
    }

    /// <summary>
    /// Only ItemId is compared, so two coolants with the same id stack whatever their other
    /// settings.
    /// </summary>
    public override bool StacksWith(IItem item) {
        return item.ItemId == ItemId;
    }

    /// <summary>
    /// Only Transient state writes anything, in the order NameKey, IconName, GroundPrefabName, and
    /// ReadFromStream must read in that same order. Chemical data, speeds and effects are not sent.
    /// </summary>
    public void WriteToStream(uLink.BitStream stream, EItemStateType type) {
        if (type == EItemStateType.Transient) {
            stream.Write(NameKey);
            stream.Write(IconName);
            stream.Write(GroundPrefabName);
        }
    }

    public void ReadFromStream(uLink.BitStream stream, EItemStateType type) {
        if (type == EItemStateType.Transient) {
            NameKey = stream.Read<string>();
            IconName = stream.Read<string>();
            GroundPrefabName = stream.Read<string>();
        }
    }


    public override string GetNameKey() {
        return NameKey;
    }

    public override string GetIconName() {
        return IconName;
    }

    public override EEquipType GetEquipType() {
        return EEquipType.Equipable;
    }

    /// <summary>
    /// Rebuilt when the cache is invalid or empty. Each description gets its own line, so effects A
    /// and B give A, newline, B, newline. With no effects the result stays empty and the loop runs
    /// again on every call.
    /// </summary>
    public override string GetEffectsString() {
        if (!_effectsString.Valid || string.IsNullOrEmpty(_effectsString.String)) {
            var sb = new StringBuilder();

            for (var i = 0; i < _entityEffects.Count; i++) {
                sb.AppendFormat("{0}\n", _entityEffects[i].GetDescriptionString());
            }

            _effectsString = new LocalizedComplexString(sb.ToString());
        }

        return _effectsString.String;
    }

    public ESlotType GetSlotType() {
        return ESlotType.CoolantSlot;
    }

    public string GetChemicalName() {
        return _chemicalName;
    }

    public string GetMolecularFormula() {
        return _molecularFormula;
    }

    /// <summary>
    /// Returns the enum member's name.
    /// </summary>
    public string GetMeasurementUnit() {
        return _unit.ToString();
    }

    public float GetCoolantSpeed() {
        return _coolantSpeed;
    }

    public float GetCoolantTemperature() {
        return _coolantTemp;
    }

    public override string GetClassTag() {
        return "Tooltips/Coolant Item";
    }

    /// <summary>
    /// Explicit IItem members expose the base item's values through the interface.
    /// </summary>
    List<EToolTipPanel> IItem.GetToolTipLayout() {
        return GetToolTipLayout();
    }

    float IItem.GetWeight() {
        return GetWeight();
    }

    string IItem.GetDescriptionTag() {
        return GetDescriptionTag();
    }

    int IItem.ItemId {
        get { return ItemId; }
        set { ItemId = value; }
    }

    int IItem.MaxStackSize {
        get { return MaxStackSize; }
    }

    List<EntityStatResourceTransition> IItem.ResourceTransitions {
        get { return ResourceTransitions; }
        set { ResourceTransitions = value; }
    }

    List<EntityStatEventTransition> IItem.EventTransitions {
        get { return EventTransitions; }
        set { EventTransitions = value; }
    }

    bool IItem.WillDropOnDeath {
        get { return WillDropOnDeath; }
    }
}
