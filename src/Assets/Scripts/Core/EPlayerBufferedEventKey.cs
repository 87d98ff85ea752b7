/*
 * Keys for buffered player events; slot keys run 8 to 15, VehicleSeat is 25, and no member is 0.
 */
namespace Assets.Scripts.Core
{
	public enum EPlayerBufferedEventKey
	{
		EquippedItem = 1,
		EquippedHeadSlot = 8,
		EquippedBodySlot,
		EquippedLegSlot,
		EquippedFeetSlot,
		EquippedArmsSlot,
		EquippedHandsSlot,
		EquippedBackpackSlot,
		EquippedFuelSlot,
		VehicleSeat = 25
	}
}
