using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Fires once the source fluid value stays in the inclusive [MinValue, MaxValue] range for
/// RequiredDuration of tick time. A positive FallOff decays progress, a negative one resets it, and
/// zero holds it.
/// </summary>
public class EntityStatResourceTransition 
{
	public EEntityFluidEffectType SourceEffectType = EEntityFluidEffectType.None;
	public float MinValue = float.MinValue;
	public float MaxValue = float.MaxValue;
	public float RequiredDuration;
	public float FallOff;
	public bool DestroySelf = true;
	/// <summary>
	/// Zero means no result item is given.
	/// </summary>
	public int ResultItemId;
    public EntityEventData RaiseOnTransition;

    //Makes the source destruction and the resource spawning the same amount. Together with the RaiseOnTransition
    //Allows buff consumption logic to be customised in terms of pills.json
    public bool TransitionStack = false;

	public string Description;
}

public class EntityStatEventTransition
{
	//Replace the opposite event sent by the transition. Overrides EffectType
	public int ResultItemId;
    public EntityEventData RaiseOnTransition;

    public EEntityEventType SourceEventType;
}
