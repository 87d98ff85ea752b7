/// <summary>
/// Interaction verbs valued in declaration order, with Interact at zero.
/// </summary>
public enum EInteractionVerb
{
	Interact,
	OpenInterface,
	Pickup,
	Drive,
	Sit,
	Arm,
	Diffuse,
	Gather,
	CloseDoor,
	OpenDoor,
	Ignite,
	Extinguish,
	NotReady,
	ItemIconDefer,
	DoorOpen,
	DoorClose,
	On,
	Off,
}
