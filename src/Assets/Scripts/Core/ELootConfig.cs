/*
 * Names loot configurations for resource nodes, creatures, crates, drills and vehicle chassis,
 * numbered implicitly from 0.
 */
namespace Assets.Scripts.Core
{
	public enum ELootConfig
	{
		GroundLog,
		Tree,
		PlainRock,
		IronRock,
		Limestone,
		Shigi,
		Cotton,
		Owrong,
		Coal,
		RedRock,
		ClayBlock,
		Shepherd,
		TealRock,
		FlintRock,
		TestBoltAction,
		Rafaga,
		Tokar,
		Bor,
		/// <summary>
		/// None sits mid-list with value 18, so the default value 0 is GroundLog, not None.
		/// </summary>
		None,
		ConsumableLootCrate,
		WeaponLootCrate,
		CommonLootCrate,
		AutomaticDrill,
		Metal2,
		Metal3,
		Metal4,
		Driftwood,
		GroundFlint,
		TokarAlbino,
		PitcherPlant,
		OilDrill,
		ExplodableRock1,
		ForestShigi,
		RoachChassis,
		GoatChassis,
		ParrotTokar,
		BlueTokar,
		WolfShigi,
		AcrticShigi,
		TropicalForrestShigi,
		RadiationBor,
		SucculentPlant,
		Yeti,
		Bigfoot
	}
}
