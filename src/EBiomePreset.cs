/// <summary>
/// Biome presets, with None as the zero and default value.
/// </summary>
public enum EBiomePreset
{
	None,
	StartingCoast,
	HotDesert,
	SaltFlats,
	ExtremeDesert,
	Arctic,
	Toxic,
	Irradiated,
	Forest,
	ExtremeArctic,
	Savannah,
	YellowForest,
	Wasteland,
}
