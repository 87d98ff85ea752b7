/*
 * Networked trigger-fire weapon that shoots projectiles, exposing shot power, effects, clip size
 * and ammo item, plus calls to assign a preloaded projectile's owner, clear the projectile buffer
 * with a timeout, and replay a reload on the proxy.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Core
{
	public interface IProjectileBasedWeapon : INetSerialiable<EItemStateType>, IItem, IEquipTriggerFire
	{
		float GetShotPower();
		List<IEntityEffect> GetEffects();

		void SetPreloadedProjectileOwner(EquippedHandlerBase handler, IProjectile projectile);
		void DestroyProjectileBufferWithTimeout(EquippedHandlerBase handler);
		void TriggerReloadProxy(EquippedHandlerBase handeler);
		int GetClipSize();
		IItem GetAmmoType();
	}
}
