/*
 * Provides the shared base for vehicle parts fitted into gear slots. The public proxy and server
 * equip methods ignore non-gear slots, build or look up the per-slot state, show or hide the
 * part's mesh and then call the abstract hook each subclass supplies; unequip destroys the slot
 * state after its hook. On the server the listed entity effects are applied to the vehicle's stats
 * on equip and removed on unequip. Owner methods are empty, and the fluent setters cast this to
 * TLeafClass so chained calls keep the concrete type.
 */
using Assets.Scripts.Core;
using System.Collections.Generic;
using System;
using System.Text;

public abstract class VehicleAttachmentBaseItem<TLeafClass, TEquippedState> : BaseItem<TLeafClass, TEquippedState>, INetSerialiable<EItemStateType>, IItem, IVehicleAttachmentItem
	where TLeafClass : VehicleAttachmentBaseItem<TLeafClass, TEquippedState>
	where TEquippedState : VehicleAttachmentItemBaseEquippedState, new()
{
	protected EVehicleAttachment _meshAttachment = EVehicleAttachment.None;
	private ESlotType _slotType;

	protected List<IEntityEffect> _entityEffects = new List<IEntityEffect>();
	protected LocalizedComplexString _effectsString;

	protected abstract void EquipProxy(EquippedHandlerProxy player, TEquippedState state, int slotNumber);
	public abstract void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false);
	protected abstract void UnEquipProxy(EquippedHandlerProxy player, TEquippedState state, int slotNumber);
	protected abstract void EquipServer(EquippedHandlerServer player, TEquippedState state, int slotNumber);
	public abstract void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false);
	protected abstract void UnEquipServer(EquippedHandlerServer player, TEquippedState state, int slotNumber);

	protected float _damageMultiplier = 0.01f;

	public VehicleAttachmentBaseItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
		// Default category and description; subclass constructors can replace them because they
		// run after this one.
		SetDescriptiveCategory("Items/Categories/Vehicle Attachment");
		SetDescriptionTag("Items/Descriptions/Generic Vehicle Attachment");
	}

	private TEquippedState EquipCommon(EquippedHandlerBase player, int slotNumber)
	{
		// Creates the per-slot state and caches the vehicle components the hooks use; the 0.3
		// second TimeTillReady is counted down by UpdateCommon.
		TEquippedState state = CreateEquippedGearState(player, slotNumber);
		state.Stats = player.GetComponent<EntityStats>();
		state.EntityManager = player.GetComponent<NetworkEntityManagerBase>();
		state.AttachmentManager = player.GetComponent<VehicleAttachmentManager>();
		state.TimeTillReady = 0.3f;
		state.TimeTillGet = 0f;

		// set mesh visible
		state.AttachmentManager.SetAttachmentVisible(_meshAttachment, true, slotNumber);
		return state;
	}

	private TEquippedState UnEquipCommon(EquippedHandlerBase player, int slotNumber)
	{
		TEquippedState state = EquippedGearState(player, slotNumber);

		// set mesh hidden
		state.AttachmentManager.SetAttachmentVisible(_meshAttachment, false, slotNumber);
		
		return state;
	}

	public void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
	{
		// Calls for non-gear slots are ignored on both the proxy and server paths.
		if (!gearSlot)
		{
			return;
		}

		TEquippedState state = EquipCommon(player, slotNumber);
		// Set before the subclass hook so the hook can use it; only proxy states get ClientSimple.
		state.ClientSimple = player.GetComponent<VehicleClientSimple>();
		EquipProxy(player, state, slotNumber);
	}

	public void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false)
	{
		if (!gearSlot)
		{
			return;
		}

		TEquippedState state = UnEquipCommon(player, slotNumber);
		UnEquipProxy(player, state, slotNumber);
		// The slot state is destroyed only after the subclass hook has used it.
		DestroyEquippedGearState(player, slotNumber);
	}

	public void EquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
	{
		if (!gearSlot)
		{
			return;
		}

		TEquippedState state = EquipCommon(player, slotNumber);
		// Controller and Motor are filled only on the server path, and the subclass server hooks
		// read them.
		state.Controller = player.GetComponent<VehicleController4Wheel>();
		state.Motor = player.GetComponent<VehicleMotor4Wheel>();

		// Apply effects here
		for (int i = 0; i < _entityEffects.Count; ++i)
		{
			// Each effect gets this slot's state as its source key and is applied to the vehicle's
			// stats with a factor of 1; unequip sets the key from the looked-up state before
			// Remove.
			_entityEffects[i].SetSourceKey(state);
			_entityEffects[i].Apply(state.Stats, EHitboxItem.None, 1f);
		}

		EquipServer(player, state, slotNumber);
	}

	public void UnEquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false)
	{
		if (!gearSlot)
		{
			return;
		}

		TEquippedState state = UnEquipCommon(player, slotNumber);

		for (int i = 0; i < _entityEffects.Count; ++i)
		{
			_entityEffects[i].SetSourceKey(state);
			_entityEffects[i].Remove(state.Stats, EHitboxItem.None);
		}

		// Effects are removed before the subclass hook here, the reverse of equip where the hook
		// runs last.
		UnEquipServer(player, state, slotNumber);
		DestroyEquippedGearState(player, slotNumber);
	}

	public string GetWorldPrefabName()
	{
		return GroundPrefabName;
	}

	/// <summary>
	/// Determines whether this instance is unique.
	/// </summary>
	/// <returns><c>true</c> if this instance is unique; otherwise, <c>false</c>.</returns>
	public override bool IsUnique()
	{
		return false;
	}

	#region Serialize

	public void WriteToStream(uLink.BitStream stream, EItemStateType type)
	{
		// Only the Default state writes anything: three strings in a fixed order that
		// ReadFromStream reads back in the same order; other types leave the stream untouched.
		if (type == EItemStateType.Default)
		{
			stream.Write<string>(NameKey);
			stream.Write<string>(IconName);
			stream.Write<string>(GroundPrefabName);
		}
	}

	public void ReadFromStream(uLink.BitStream stream, EItemStateType type)
	{
		if (type == EItemStateType.Default)
		{
			NameKey = stream.Read<string>();
			IconName = stream.Read<string>();
			GroundPrefabName = stream.Read<string>();
		}
	}

	#endregion

	protected bool UpdateCommon(VehicleAttachmentItemBaseEquippedState state, float delta)
	{
		// The tick that brings the delay to 0 or below calls OnReady but still returns false, so
		// work starts one tick later: 0.3 with delta 0.2 gives 0.1 (false), then -0.1 with OnReady
		// (false), then true. The cast requires the state passed in to be a TEquippedState.
		if (state.TimeTillReady > 0f)
		{
			state.TimeTillReady -= delta;
			if (state.TimeTillReady <= 0f)
			{
				OnReady((TEquippedState)state, delta);
			}
			return false;
		}
		return true;
	}

	protected virtual void OnReady(TEquippedState state, float delta)
	{
	}

	public override string GetNameKey()
	{
		return NameKey;
	}

	public override string GetIconName()
	{
		return IconName;
	}

	public ESlotType GetSlotType()
	{
		return _slotType;
	}

	public override string GetEffectsString()
	{
		// Builds and caches one line per effect, each description followed by a newline; with no
		// effects the result is empty, so it is rebuilt on every call.
		if (!_effectsString.Valid || string.IsNullOrEmpty(_effectsString.String))
		{
			StringBuilder builder = new StringBuilder();

			for (int index = 0; index < _entityEffects.Count; ++index)
			{
				builder.AppendFormat("{0}\n", _entityEffects[index].GetDescriptionString());
			}

			_effectsString = new LocalizedComplexString(builder.ToString());
		}
		return _effectsString.String;
	}

	public TLeafClass AddEffect(IEntityEffect effect)
	{
		// Casts this to the leaf type so chained setters keep returning the concrete item class.
		_entityEffects.Add(effect);
		return (TLeafClass)this;
	}

	public List<IEntityEffect> GetEffects()
	{
		// Returns the list itself, so changes made through it affect what equip applies.
		return _entityEffects;
	}

	public TLeafClass MeshAttachment(EVehicleAttachment attachment)
	{
		_meshAttachment = attachment;
		return (TLeafClass)this;
	}

	public TLeafClass SlotType(ESlotType slotType)
	{
		_slotType = slotType;
		return (TLeafClass)this;
	}

	public TLeafClass SlotType(float damageMultiplier)
	{
		// This overload sets the damage multiplier; the ESlotType overload sets the slot type.
		_damageMultiplier = damageMultiplier;
		return (TLeafClass)this;
	}

	public float GetDamageMultiplier()
	{
		// Defaults to 0.01 unless set.
		return _damageMultiplier;
	}

	public void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner EquippedHandler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
		// This does nothing but is required so the slot will get items by category
	}

	public void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
	{
		// This does nothing but is required so the slot will get items by category
	}

	public void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false)
	{
		// This does nothing but is required so the slot will get items by category
	}

	public TLeafClass DamageMultiplier(float value)
	{
		_damageMultiplier = value;
		return (TLeafClass)this;
	}

	#region IItem Explicit Calls

	List<EToolTipPanel> IItem.GetToolTipLayout()
	{
		// The explicit IItem members forward to the inherited members of the same name.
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
		get
		{
			return ItemId;
		}
		set
		{
			ItemId = value;
		}
	}

	int IItem.MaxStackSize
	{
		get
		{
			return MaxStackSize;
		}
	}

	List<EntityStatResourceTransition> IItem.ResourceTransitions
	{
		get
		{
			return ResourceTransitions;
		}
		set
		{
			ResourceTransitions = value;
		}
	}

	List<EntityStatEventTransition> IItem.EventTransitions
	{
		get
		{
			return EventTransitions;
		}
		set
		{
			EventTransitions = value;
		}
	}

	bool IItem.WillDropOnDeath
	{
		get
		{
			return WillDropOnDeath;
		}
	}
	#endregion IItem Explicit Calls
}
