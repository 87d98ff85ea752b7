/*
 * Engine attachment whose only work is on the server: equipping sets the vehicle controller's
 * engine flag and unequipping clears it, using the Controller the base server equip fills before
 * calling the hook. Proxy hooks and both per-tick updates do nothing.
 */
using Assets.Scripts.Core;

public class VehicleAttachmentEngineItem : VehicleAttachmentBaseItem<VehicleAttachmentEngineItem, VehicleAttachmentItemBaseEquippedState>
{
	public VehicleAttachmentEngineItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
		// Replaces the generic category and description set by the base constructor.
		SetDescriptiveCategory("Items/Categories/Engine");
		SetDescriptionTag("Items/Descriptions/Generic Engine");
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
		state.Controller.SetHasEngine(true);
	}

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
	}

	protected override void UnEquipServer(EquippedHandlerServer player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
		state.Controller.SetHasEngine(false);
	}
}
