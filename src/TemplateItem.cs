/*
 * Defines a weapon item whose equip, update and unequip hooks are split between the owning client,
 * remote proxies and the server, each working on a TemplateItemEquippedState looked up per
 * handler. TriggerFireProxy finds the state for a handler and fires the animator's Fire trigger.
 * Equipping on the owner or the server stores a storage reference on the state, and every unequip
 * path clears the character's HasSightedWeapon flag. The three update methods only run the shared
 * UpdateCommon check.
 */
using Assets.Scripts.Core;

public class TemplateItem : WeaponBaseItem<TemplateItem, TemplateItemEquippedState>, INetSerialiable<EItemStateType>, IItem
{
	private ECharacterMeshAttachment _meshAttachment;

	public TemplateItem(int itemId, string nameKey, string iconName) : base(itemId, nameKey, iconName)
	{
	}

	public void TriggerFireProxy(EquippedHandlerBase handler)
	{
		// Looks up the state held for this handler so the trigger reaches that handler's animator.
		TemplateItemEquippedState state = EquippedState(handler);
		TriggerFire(state);
	}

	private void TriggerFire(TemplateItemEquippedState state)
	{
		// Skips the trigger when the state has no animator, so nothing is fired for a handler
		// without one.
		if (state.Animator != null)
		{
			state.Animator.SetTrigger("Fire");
		}
	}

	protected override void EquipOwner(EquippedHandlerOwner player, TemplateItemEquippedState state, bool gearSlot = false)
	{
		// The owner side finds storage through an interface lookup on the player, while the server
		// path asks the handler's GetStorage instead.
		state.Storage = player.GetComponentByInterface<IStorable>();
	}

	protected override void OnReady(TemplateItemEquippedState state, float delta)
	{
	}

	public override void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
		TemplateItemEquippedState state = EquippedState(handler);
		// A false result from the shared UpdateCommon ends the tick early; the proxy and server
		// updates use the same gate.
		if (!UpdateCommon(state, delta))
		{
			return;
		}
	}

	protected override void UnEquipOwner(EquippedHandlerOwner player, TemplateItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = false;
	}

	protected override void EquipProxy(EquippedHandlerProxy player, TemplateItemEquippedState state, bool gearSlot = false)
	{
	}

	public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
	{
		TemplateItemEquippedState state = EquippedState(handler);
		if (!UpdateCommon(state, delta))
		{
			return;
		}
	}

	protected override void UnEquipProxy(EquippedHandlerProxy player, TemplateItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = false;
	}

	protected override void EquipServer(EquippedHandlerServer player, TemplateItemEquippedState state, bool gearSlot = false)
	{
		state.Storage = player.GetStorage();
		// Sets the server-side readiness delay to 0.7; the owner and proxy equips here leave
		// TimeTillReady untouched.
		state.TimeTillReady = 0.7f;
	}

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
		TemplateItemEquippedState state = EquippedState(handler);
		if (!UpdateCommon(state, delta))
		{
			return;
		}
	}

	protected override void UnEquipServer(EquippedHandlerServer player, TemplateItemEquippedState state, bool gearSlot = false)
	{
		state.Character.State.HasSightedWeapon = false;
	}
}
