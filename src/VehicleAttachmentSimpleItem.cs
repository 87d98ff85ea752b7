/*
 * Vehicle attachment with no behaviour of its own: every hook is empty, so equipping only does
 * what the base class does, showing or hiding the mesh for the slot and, on the server, applying
 * or removing the listed effects. Its constructor sets no category, keeping the base's generic
 * labels.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class VehicleAttachmentSimpleItem : VehicleAttachmentBaseItem<VehicleAttachmentSimpleItem, VehicleAttachmentItemBaseEquippedState>
{
	public VehicleAttachmentSimpleItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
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
    }

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
	}

	protected override void UnEquipServer(EquippedHandlerServer player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
    }
}
