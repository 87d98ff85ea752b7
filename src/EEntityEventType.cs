/// <summary>
/// Entity event kinds valued from zero in declared order; the zone enter, stay and leave events
/// take values zero to two.
/// </summary>
public enum EEntityEventType
{
	EnterEffectZone,
	StayEffectZone,
	LeaveEffectZone,
	BinaryEffectAdded,
	BinaryEffectRemoved,
	ApplyEntityEffect,
	RemoveEntityEffect,
	Die,
	FullHealth,
	Damaged,
	Mined,
	Explode,
	Freeze,
	Overheat,
	Ignite,
	Unhealthy,
	Repaired,
	AlertMessage,
	SetAlertLevel,
	EventGroup,
	AttentionRequired,
	EffectEvent,
	SoundEvent,
	SetAmbientEffectLevel,
}
