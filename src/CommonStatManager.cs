/*
 * On the server only, answers an Explode event from this object's EntityStats with an explosion at
 * its position, a drop of any stored items, then a network destroy.
 */
using UnityEngine;
using Assets.Scripts.Core;

public class CommonStatManager : HurtMonoBehavior{
	
	EntityStats _stats;
	
	// Use this for initialization
    public void Start () {
		// EntityStats must be on the same object, or the subscription on the next line fails.
		_stats = GetComponent<EntityStats>();
		_stats.OnEventPublished += StatsOnEventPublished;
	}

	void StatsOnEventPublished (EntityEventData eventData, EntityEffectSourceData sourceData = null) {
		if(!uLink.Network.isServer){
			return;
		}
		if(eventData.EventType == EEntityEventType.Explode){
			EffectManagerServer.ExplodeServer(transform.position, Vector3.up);
			IStorable storable = gameObject.GetComponentByInterface<IStorable>();
			if(storable != null){
				storable.DropAll();
			}
			Singleton<NetworkManager>.Instance.NetDestroy(networkView);
		}
	}
}
