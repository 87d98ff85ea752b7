/*
 * Extends the base held-item state with a use timer and a raised flag.
 */
using System;
using Object = System.Object;

public class MeleeWeaponEquippedState : ItemBaseEquippedState
{
    public float TimeTillUse;
    public bool IsRaised;
}
