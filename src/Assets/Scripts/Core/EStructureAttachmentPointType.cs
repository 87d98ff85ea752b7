/*
 * Structure attachment point kinds: walls, floors, trusses, doors, pipes, torches, removal points
 * and Disabled.
 */
namespace Assets.Scripts.Core
{
	public enum EStructureAttachmentPointType
	{
		Wall,
		AdjacentFoundation,
		AdjacentFloor,
		RampStart,
		AdjacentTruss,
		Disabled,
		DoorFrame,
		Door,
		RemovalPoint,
		GarageDoor,
		ItemPipe,
		LiquidPipe,
		WirePipe,
		Torch
	}
}
