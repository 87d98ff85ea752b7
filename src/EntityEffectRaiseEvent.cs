/*
 * Sends one fixed event to the target's HandleEvent when the effect is applied or, after
 * RaiseOnRemove, only when it is removed, never at both points. Weight, hitbox and source data are
 * not used.
 */
using UnityEngine;

public class EntityEffectRaiseEvent : IEntityEffect {
	readonly EntityEventData _eventData;
	
	public EntityEffectRaiseEvent(EntityEventData eventData){
		_eventData = eventData;
	}
	
	/// <summary>
	/// False by default, so the event fires on Apply.
	/// </summary>
	private bool _raiseOnRemove;
	
	/// <summary>
	/// Returns this so the call can be chained after the constructor.
	/// </summary>
	public EntityEffectRaiseEvent RaiseOnRemove(){
		_raiseOnRemove = true;
		return this;
	}
	
	#region IEntityEffect implementation
	
	public void Apply (EntityStats target, EHitboxItem hitbox = EHitboxItem.None, float weight = 1) {
		Apply(target, (EntityEffectSourceData)null, hitbox, weight);
	}
	
	public void Remove (EntityStats target, EHitboxItem hitbox = EHitboxItem.None) {
		Remove(target, (EntityEffectSourceData)null, hitbox);
	}
	
	public void Apply (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None, float weight = 1) {
		if(!_raiseOnRemove){
			target.HandleEvent(_eventData);
		}
	}

	public void Remove (EntityStats target, EntityEffectSourceData sourceData, EHitboxItem hitbox = EHitboxItem.None) {
		if(_raiseOnRemove){
			target.HandleEvent(_eventData);
		}
	}
	
	public string GetDescriptionString () {
		return "Triggers a " + _eventData.EventType + " event";
	}
	
	/// <summary>
	/// There are no keyed entries, so the key is ignored.
	/// </summary>
	public void SetSourceKey (object state) {
	}
	
	#endregion
}
