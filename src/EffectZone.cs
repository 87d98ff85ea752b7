/*
 * Applies every effect built by sibling builder components to each EntityStats whose collider, or
 * proxy collider, is inside this trigger, and removes them when it leaves; this tracking runs only
 * on the server. Each target is counted once per overlapping collider, so effects are applied on
 * the first entry and removed only when the last collider exits. Disabling, network destroy and
 * destroy strip the effects from all tracked targets and clear the tracking.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class EffectZone : HurtMonoBehavior{
	public bool RunOnClient = true;
	public float Weight = 1;
	
	private IEntityEffect[] _effects;
	
	/// <summary>
	/// Number of overlapping colliders per target; an entry is removed rather than kept at 0.
	/// </summary>
	private readonly Dictionary<EntityStats, int> _activeStatsSet;
	private readonly List<EntityStats> _statsPure;
	
	public EffectZone(){
		_activeStatsSet = new Dictionary<EntityStats, int>();
		_statsPure = new List<EntityStats>();
	}
	
	public void Awake(){
		var buildersComp = this.GetComponentsByInterface<IEffectZoneBuilder>();

		_effects = new IEntityEffect[buildersComp.Length];
		
		for(int i = 0; i < buildersComp.Length; i++){
			IEffectZoneBuilder builder = (IEffectZoneBuilder) buildersComp[i];
			_effects[i] = builder.GetEffect();
			// Each builder is destroyed once its effect is built, so _effects is all the zone
			// keeps.
			Destroy(buildersComp[i]);
		}
	}
	
	public void OnNetInstantiate(){
		_activeStatsSet.Clear();
		_statsPure.Clear();
	}

	public void OnTriggerEnter(Collider other){
		if(!uLink.Network.isServer){
			return;
		}
		
		var stats = other.gameObject.GetComponent<EntityStats>();
		if(stats != null){
			AddStats(stats);
		}else{
			var proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
			if(proxy != null){
				AddStats(proxy.Stats);
			}
		}
	}

	public void OnTriggerExit(Collider other){
		if(!uLink.Network.isServer){
			return;
		}
		
		var stats = other.gameObject.GetComponent<EntityStats>();
		if(stats != null){
			RemoveStats(stats);
		}else{
			var proxy = other.gameObject.GetComponent<EntityStatsTriggerProxy>();
			if(proxy != null){
				RemoveStats(proxy.Stats);
			}
		}
	}
	
	public void AddStats(EntityStats stats){
		int count;
		// Example: a body collider and then a proxy collider for the same target give count 2 but
		// only one Apply.
		if(_activeStatsSet.TryGetValue(stats, out count)){
			_activeStatsSet[stats] = count + 1;
		}else{
			_activeStatsSet[stats] = 1;
			for(int i = 0; i < _effects.Length; i++){
				// Weight goes to each effect, and each effect decides how to use it.
				_effects[i].Apply(stats, EHitboxItem.None, Weight);
			}
			_statsPure.Add(stats);
		}
	}

	public void RemoveStats(EntityStats stats){
		int count;
		if(_activeStatsSet.TryGetValue(stats, out count)){
			count--;
			if(count == 0){
				_activeStatsSet.Remove(stats);
				_statsPure.Remove(stats);
				for(int i = 0; i < _effects.Length; i++){
					_effects[i].Remove(stats, EHitboxItem.None);
				}
			}else{
				_activeStatsSet[stats] = count;
			}
		}
	}
	
	void OnDisable()
	{
		CleanUp();
	}
	
	public void OnNetDestroy(){
		CleanUp();
	}
	
	public void OnDestroy(){
		CleanUp();
	}
	
	void CleanUp(){
		if(uLink.Network.isServer){
			for(int i = 0; i < _statsPure.Count; i++){
				var stat = _statsPure[i];
				// Skips targets that were destroyed while inside the zone.
				if(stat != null){
					for(int j = 0; j < _effects.Length; j++){
						_effects[j].Remove(stat, EHitboxItem.None);
					}
				}
			}
			
			_activeStatsSet.Clear();
			_statsPure.Clear();
		}
	}
}
