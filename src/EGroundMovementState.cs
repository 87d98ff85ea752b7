/*
 * Five ground movement states, with Idle as the zero default value.
 */
using UnityEngine;

public enum EGroundMovementState
{
	Idle,
	Fleeing,
	AttackChase,
	RangeAttackSetup,
	Wandering,
}
