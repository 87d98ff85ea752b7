/*
 * Weapon item contract adding hit claims against a networked target, with a hitbox and two time
 * values, plus an effects list.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Core;

public interface IWeaponBaseItem : INetSerialiable<EItemStateType>, IItem
{
    void ClaimHit(EquippedHandlerBase handler, 
                  uLink.NetworkView target, 
                  EHitboxItem Hitbox, 
                  int HitTime,
                  int playerTime);
    List<IEntityEffect> GetEffects();
}
