/// <summary>
/// Entity stat and damage channel kinds, numbered from zero in declaration order, so Health is zero
/// and the default value, while None sits mid-list at 43. Members suffixed UNUSED stay in the list,
/// which keeps every later member's number unchanged; removing or inserting one would renumber
/// everything after it. Only some members carry a FluidEffectDescription attribute, each giving a
/// key under EntityStats and a boolean flag. DamageProxyArms and DamageProxyHands share the same
/// Hand Damage key. The DamageHitboxProxy members name single body regions such as the left forearm
/// or right calf, while the DamageProxy members cover coarser body areas.
/// </summary>
public enum EEntityFluidEffectType
{
	Health,
	Hydration,
	Nutrition,
	BodyTemperature,
	ExternalTemperature,
	ImmunityUNUSED,
	SleepUNUSED,
	Radiation,
	Oxygen,
	ToxicityUNUSED,
	Dampness,
	Speed,
	[FluidEffectDescription("EntityStats/Pace", false)]
	Pace,
	Energy,
	MetabolismSpeedUNUSED,
	[FluidEffectDescription("EntityStats/Player Damage", false)]
	Damage,
	[FluidEffectDescription("EntityStats/Explosion Damage", false)]
	RadialDamageProxy,
	[FluidEffectDescription("EntityStats/Head Damage", false)]
	DamageProxyHead,
	[FluidEffectDescription("EntityStats/Chest Damage", false)]
	DamageProxyBody,
	[FluidEffectDescription("EntityStats/Hand Damage", false)]
	DamageProxyArms,
	[FluidEffectDescription("EntityStats/Hand Damage", false)]
	DamageProxyHands,
	[FluidEffectDescription("EntityStats/Leg Damage", false)]
	DamageProxyLegs,
	[FluidEffectDescription("EntityStats/Foot Damage", false)]
	DamageProxyFeet,
	DamageHitboxProxySpine,
	DamageHitboxProxyChest,
	DamageHitboxProxyLeftArm,
	DamageHitboxProxyLeftForearm,
	DamageHitboxProxyLeftHand,
	DamageHitboxProxyRightArm,
	DamageHitboxProxyRightForearm,
	DamageHitboxProxyRightHand,
	DamageHitboxProxyHead,
	DamageHitboxProxyStomach,
	DamageHitboxProxyHips,
	DamageHitboxProxyLeftLeg,
	DamageHitboxProxyLeftCalf,
	DamageHitboxProxyRightLeg,
	DamageHitboxProxyRightCalf,
	DamageHitboxProxyRightFoot,
	DamageHitboxProxyLeftFoot,
	[FluidEffectDescription("EntityStats/Mining Power", false)]
	MineHealth,
	[FluidEffectDescription("EntityStats/Chopping Power", false)]
	WoodHealth,
	DamageProxyHeart,
	None,
	[FluidEffectDescription("EntityStats/Nutrition From Food", false)]
	EatingFoodProxy,
	[FluidEffectDescription("EntityStats/Sun Protection", true)]
	SunProtection,
	[FluidEffectDescription("EntityStats/Cold Protection", true)]
	ColdProtection,
	ColdBar,
	HeatBar,
	[FluidEffectDescription("EntityStats/Storage Capacity", true)]
	StorageCapacity,
	[FluidEffectDescription("EntityStats/Fall Damage", false)]
	FallDamageProxy,
	OilStorage,
	WaterStorage,
	PowerStorage,
	Oilyness,
	Bravery,
	Intimidation,
	Prestige,
	Age,
	Wind,
	Toxin,
	Repair,
	Hungerbar,
	ResetTimer,
	[FluidEffectDescription("EntityStats/Creature Damage", false)]
	PlayerToCreatureDamage,
	[FluidEffectDescription("EntityStats/Creature Armor", true)]
	CreatureDamageArmor,
	[FluidEffectDescription("EntityStats/Creature To Player Damage", false)]
	CreatureToPlayerDamage,
	TimeAlive,
	AttachmentDamage,
	EnginePower,
	Weight,
	VehicleArmor,
	TopSpeed,
	Traction,
	TurnSpeed,
	FuelConsumption,
	ToxinVelocity,
	Infamy,
	Windburn,
	RespawnTime,
}
