using UnityEngine;
using Assets.Scripts.Core;

/// <summary>
/// The state of an equipped gear item
/// </summary>
public class GearItemEquippedState {

    /// <summary>
    /// Unlike the other equipped states here, this does not derive from ItemBaseEquippedState.
    /// </summary>
    public Transform CamPos;
    public bool AttackTriggered;

    public NetMovementServerPlayerOwned Character { get; set; }
    public EntityStats PlayerStats { get; set; }
    public CharacterAnimationInputs Animator { get; set; }
}
