/*
 * Inspector-set builder that EffectZone turns into an effect adding one binary effect, with this
 * icon and auto-expire time.
 */
using UnityEngine;

public class EffectZoneBuilderBinaryEffect : HurtMonoBehavior, IEffectZoneBuilder {
	public EEntityBinaryEffectType EffectType = EEntityBinaryEffectType.Idgaf;
	public string IconName = "S_Holy02";
	public float ExpireTime = -1;

	public IEntityEffect GetEffect(){
		return new EntityEffectAddBinaryEffect(EffectType, new StandardEntityBinaryEffect(IconName).AutoExpire(ExpireTime));
	}
}
