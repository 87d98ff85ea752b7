/*
 * Gearbox attachment that acts only on the server: equip copies its gear count to the vehicle
 * motor and sets the controller's gearbox flag, and unequip clears the flag. Proxy hooks and
 * per-tick updates are empty, and GearCount configures the count fluently.
 */
using Assets.Scripts.Core;

public class VehicleAttachmentGearBoxItem : VehicleAttachmentBaseItem<VehicleAttachmentGearBoxItem, VehicleAttachmentItemBaseEquippedState>
{
	/// <summary>
	/// Defaults to 5 and is copied to the motor on server equip.
	/// </summary>
	private int _gearCount = 5;

	public VehicleAttachmentGearBoxItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
		SetDescriptiveCategory("Items/Categories/Gearbox");
		SetDescriptionTag("Items/Descriptions/Generic Gearbox");
	}

	protected override void EquipProxy(EquippedHandlerProxy player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
	}

	public override void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy handler, int slotNumber, bool gearSlot = false)
	{
	}

	protected override void UnEquipProxy(EquippedHandlerProxy player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
	}

	protected override void EquipServer(EquippedHandlerServer player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
		// Unequip clears only the gearbox flag and leaves the motor's GearCount as last set.
		state.Motor.GearCount = _gearCount;
		state.Controller.SetHasGearbox(true);
	}

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
	}

	protected override void UnEquipServer(EquippedHandlerServer player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
		state.Controller.SetHasGearbox(false);
	}

	public VehicleAttachmentGearBoxItem GearCount(int count)
	{
		_gearCount = count;
		return this;
	}
}
