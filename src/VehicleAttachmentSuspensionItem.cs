/*
 * Suspension attachment that sets spring, damping and distance on the wheels belonging to its slot
 * when equipped on the server, and writes fixed values back on unequip. The three values come from
 * the fluent Stiffness, DampRate and Distance setters; proxy hooks and per-tick updates are empty.
 */
using Assets.Scripts.Core;

public class VehicleAttachmentSuspensionItem : VehicleAttachmentBaseItem<VehicleAttachmentSuspensionItem, VehicleAttachmentItemBaseEquippedState>
{
	/// <summary>
	/// These fields stay 0 until Stiffness, DampRate and Distance are called.
	/// </summary>
	private float _stiffNess;
	private float _dampRate;
	private float _distance;

	public VehicleAttachmentSuspensionItem(int itemId, string name, string iconName) : base(itemId, name, iconName)
	{
		// Only the category is replaced; the description tag stays the base's generic one.
		SetDescriptiveCategory("Items/Categories/Suspension");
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
        // The slot number selects a group of wheel indices, and each wheel in the group gets this
        // item's spring, damping and distance.
        SuspensionGroupMapping group = state.AttachmentManager.GetSuspensionGroupMapping(slotNumber);

        for(int i = 0; i < group.WheelIndexList.Length; ++i)
		{
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionSpring = _stiffNess;
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionDampening = _dampRate;
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionDistance = _distance;
        }
	}

	public override void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer handler, ref InputControls input, int slotNumber, bool gearSlot = false)
	{
	}

	protected override void UnEquipServer(EquippedHandlerServer player, VehicleAttachmentItemBaseEquippedState state, int slotNumber)
	{
        // Unequip writes fixed values rather than restoring earlier ones: spring 9000, damping
        // 200, distance 0.01.
        SuspensionGroupMapping group = state.AttachmentManager.GetSuspensionGroupMapping(slotNumber);

        for (int i = 0; i < group.WheelIndexList.Length; ++i)
        {
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionSpring = 9000f;
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionDampening = 200f;
            state.Motor.WheelArray[group.WheelIndexList[i]].SuspensionDistance = 0.01f;
        }
    }

	public VehicleAttachmentSuspensionItem Stiffness(float stiffness)
	{
		_stiffNess = stiffness;
		return this;
	}

	public VehicleAttachmentSuspensionItem DampRate(float dampRate)
	{
		_dampRate = dampRate;
		return this;
	}

	public VehicleAttachmentSuspensionItem Distance(float distance)
	{
		_distance = distance;
		return this;
	}
}
