/*
 * Effect that adds one binary effect instance under a type on Apply and removes that type on
 * Remove, ignoring source data and hitbox.
 */
using UnityEngine;

public class EntityEffectAddBinaryEffect : IEntityEffect {
	readonly EEntityBinaryEffectType _effectType;
	readonly IEntityBinaryEffect _effect;
	
	public EntityEffectAddBinaryEffect(EEntityBinaryEffectType effectType, IEntityBinaryEffect effect){
		_effect = effect;
		_effectType = effectType;
	}

	public void Apply (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1) {
		target.AddBinaryEffect(_effectType, _effect);
	}
	
	public void Remove (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None) {
		target.RemoveBinaryEffect(_effectType);
	}
	
	public string GetDescriptionString () {
		var time = _effect.GetAutoExpireTime();
		// Example: an expire time of 5 gives "Adds <type> Effect for 5s", and a time of zero or
		// less leaves the suffix off.
		return "Adds " + _effectType + " Effect" + (time > 0? " for " + time + "s": string.Empty);
	}
	
	/// <summary>
	/// No keyed entries here, so the key is ignored.
	/// </summary>
	public void SetSourceKey (object state) {
	}
	
	public void Apply (EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1) {
		// Passes a weight of 1 because the binary effect does not use weight.
		Apply(target, EntityEffectSourceData.None, hitbox, 1);
	}
	
	public void Remove (EntityStats target, EHitboxItem hitbox = EHitboxItem.None) {
		Remove(target, EntityEffectSourceData.None, hitbox);
	}
}
