/*
 * Holds a gun's per-equip data: the preloaded projectile queue, ammo storage, the trigger-edge
 * flag, the reload timer and flags, and the out-of-ammo alert flag.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using uLink;
using UnityEngine;

public class GunItemEquippedState : ItemBaseEquippedState
{
    public Queue<IProjectile> PreloadedProjectile;
    public IStorable Storage;
    public bool FirePrevious;
    public bool IsFiring;
    public int AmmoCount;
    public float TimeTillReload;
    public bool HasReloaded;
    public bool HasInitialized;
    public bool NotifyOnEmpty;
    public float TimeTillNextSingleLoad;
    public float TimeTillNextShot;

}
