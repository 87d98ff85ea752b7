/// <summary>
/// Construction prefab kinds, valued by declaration position starting from zero, with Removal
/// first. Walls, doorways and doors, both plain and garage, each have metal and stone variants
/// listed together. Inserting a member mid-list shifts every later numeric value wherever these are
/// stored or sent as integers.
/// </summary>
public enum EConstructionPrefab
{
	RemovalConstructionItem,
	FoundationConstructionItem,
	RampFoundationConstructionItem,
	WallConstructionItem,
	MetalWallConstructionItem,
	StoneWallConstructionItem,
	ShortWallConstructionItem,
	TrussConstructionItem,
	FloorConstructionItem,
	DoorwayWoodenConstructionItem,
	DoorwayMetalConstructionItem,
	DoorwayStoneConstructionItem,
	WoodDoorDynamicConstructionItem,
	MetalDoorDynamicConstructionItem,
	StoneDoorDynamicConstructionItem,
	GarageDoorwayWoodenConstructionItem,
	GarageDoorwayMetalConstructionItem,
	GarageDoorwayStoneConstructionItem,
	GarageDoorWoodDynamicConstructionItem,
	GarageDoorMetalDynamicConstructionItem,
	GarageDoorStoneDynamicConstructionItem,
	RampTrussConstructionItem,
	SteepRampTrussConstructionItem,
	RoofConstructionItem,
	TorchConstructionItem
}
