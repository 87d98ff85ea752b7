using System;
using UnityEngine;

/// <summary>
/// Plain field bag with no logic. A field added here must also be added to SetValuesFrom and Reset,
/// or copies and resets will carry a stale value.
/// </summary>
[Serializable]
public class CharMotorRewindDependantState
{
    public float CrouchHeight; 		// The height of the character when he's crouching
    public float CrouchVelocity; 	// The up/down velocity of the character's head when he's crouching		
    public float GroundAngle; 		// A dot product calculation of the ground normal
    public Vector3 GroundNormal; 	// The ground normal
    public Vector3 XZVelocity; 		// The X/Z components of the velocity of the player.		
    public bool HasSightedWeapon; 	// If the character has his weapon sighted		
    public bool IsCrouching; 		// If the character is crouching		
    public bool IsGrounded; 		// If the character is grounded
    public bool IsTouchingWall; 	// If the character is in contact with a wall		
    public EPerspective Perspective;		// The current camera perspective
    public Vector3 PreMoveVelocity; // The velocity of the character before being processed this frame 		
    public float SightedAmount; 	// How much the weapon has been sighted by 0.0 to 1.0 (0.5 is halfway a.k.a.: stepped out slightly)		
    public float SightedVelocity; 	// Used to help smoothout weapon lost-sight		
    public byte TicksTillSprint; 	// The amount of ticks (prediction frames) until the player can start sprinting again.
    public byte TicksSinceJump; 	// The amount of ticks (prediction frames) since the player last jumped.		
    public bool IsSprinting;		// If the character is activily sprinting

    public CharMotorRewindDependantState() { }

    /// <summary>
    /// Copies field by field, so this instance stays a separate object from state. Vector3 and the
    /// other members are value types, so nothing stays shared afterwards. A null state throws.
    /// </summary>
    public void SetValuesFrom(CharMotorRewindDependantState state)
    {
        // set values
        this.CrouchHeight = state.CrouchHeight;
        this.CrouchVelocity = state.CrouchVelocity;
        this.GroundAngle = state.GroundAngle;
        this.GroundNormal = state.GroundNormal;
        this.XZVelocity = state.XZVelocity;
        this.HasSightedWeapon = state.HasSightedWeapon;
        this.IsCrouching = state.IsCrouching;
        this.IsGrounded = state.IsGrounded;
        this.IsTouchingWall = state.IsTouchingWall;
        this.Perspective = state.Perspective;
        this.PreMoveVelocity = state.PreMoveVelocity;
        this.SightedAmount = state.SightedAmount;
        this.SightedVelocity = state.SightedVelocity;
        this.TicksTillSprint = state.TicksTillSprint;
        this.TicksSinceJump = state.TicksSinceJump;
        this.IsSprinting = state.IsSprinting;
    }

    /// <summary>
    /// This is not a zeroing. IsGrounded becomes true and Perspective becomes FirstPerson, so a
    /// reset character starts on the ground in first person.
    /// </summary>
    internal void Reset()
    {
        this.CrouchHeight = 0;
        this.CrouchVelocity = 0;
        this.GroundAngle = 0;
        this.GroundNormal = Vector3.zero;
        this.XZVelocity = Vector3.zero;
        this.HasSightedWeapon = false;
        this.IsCrouching = false;
        this.IsGrounded = true;
        this.IsTouchingWall = false;
        this.Perspective = EPerspective.FirstPerson;
        this.PreMoveVelocity = Vector3.zero;
        this.SightedAmount = 0;
        this.SightedVelocity = 0;
        this.TicksTillSprint = 0;
        this.TicksSinceJump = 0;
        this.IsSprinting = false;
    }
}
