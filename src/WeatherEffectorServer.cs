/*
 * On the server, tracks entities whose colliders enter this weather's trigger and applies the
 * configured entity effect sets to their stats by the weight at their position. An entity is
 * registered once, with a death listener and only the collider that brought it in; that collider's
 * exit or the entity's death applies zero weight to clear effects and drops it. SlowUpdate
 * reapplies weights, prunes destroyed entities, despawns the effector over the network after its
 * duration and returns a tick count that grows with the tracked number.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

public class WeatherEffectorServer : WeatherEffector {


	private List<IBiomeAffectedObject> _affectedObjects;
	private List<EntityEffectSet> _entityEffects;
	private Dictionary<Collider, IBiomeAffectedObject> _colliderEntityMapping;

	#region Unity Functions

    void Awake() {
		_affectedObjects = new List<IBiomeAffectedObject>();
		// Effect sets come from the configuration for WeatherType, so that must be set before
		// Awake.
		_entityEffects = WeatherConfigurationBuilder.GetConfiguration(WeatherType).EntityEffectSets;
		_colliderEntityMapping = new Dictionary<Collider,IBiomeAffectedObject>();
    }

	public override void OnDestroy() {
		base.OnDestroy();
		foreach (IBiomeAffectedObject obj in _affectedObjects) {
			// Equals(null) also catches destroyed Unity objects whose references are still held.
			if (obj != null && !obj.Equals(null)) {
				obj.OnEntityDie.RemoveListener(OnEntityDie);
			}
		}
	}
	#endregion

	protected override void Init() {
		
	}

	public void OnTriggerEnter(Collider other) {
		IBiomeAffectedObject biomeObj = other.transform.GetComponentByInterfaceInAncestors<IBiomeAffectedObject>();
        if (biomeObj != null && !_affectedObjects.Contains(biomeObj)) {
			biomeObj.OnEntityDie.AddListener(OnEntityDie);
            _affectedObjects.Add(biomeObj);
			_colliderEntityMapping.Add(other, biomeObj);
        }
	}

	public void OnTriggerExit(Collider other) {

		IBiomeAffectedObject biomeObj;
		
		// A second collider of an already tracked entity was never mapped, so its exit is ignored
		// here.
		if (!_colliderEntityMapping.TryGetValue(other, out biomeObj))
        {
            return;
        }
        if (biomeObj == null) {
            Debug.LogError("Object was registered with weather but doesn't have a IBiomeAffectedObject on it.", other.gameObject);
        }
		Apply(biomeObj, 0.0f);
		biomeObj.OnEntityDie.RemoveListener(OnEntityDie);
        _affectedObjects.Remove(biomeObj);
        _colliderEntityMapping.Remove(other);
	}
	
	public override float SlowUpdate(float tickSizes)
	{
		for (int i = _affectedObjects.Count - 1; i >= 0; i--)
		{
			if (_affectedObjects[i] == null || _affectedObjects[i].Equals(null))
			{
				_affectedObjects.RemoveAt(i);
				continue;
			}
			float weight = GetWeight(_affectedObjects[i].GetPosition());
			Apply(_affectedObjects[i], weight);
		}
		if (this.TimeAlive > this.TotalDuration)
		{
			Singleton<NetworkManager>.Instance.NetDestroy(this.networkView);
		}
		// One tick per five entities, rounded up: 0 gives 0, 7 gives 2.
		return Mathf.CeilToInt(_affectedObjects.Count / 5f);
	}

    void OnEntityDie(IBiomeAffectedObject biomeObject) {
        RemoveEntity(biomeObject);
    }

	private void RemoveEntity(IBiomeAffectedObject biomeObject) {
		Apply(biomeObject, 0f);
		biomeObject.OnEntityDie.RemoveListener(OnEntityDie);
		_affectedObjects.Remove(biomeObject);
		// Returning right after Remove stops the foreach before it runs on the changed dictionary;
		// only the entity's one mapped collider is removed.
		foreach (KeyValuePair<Collider, IBiomeAffectedObject> i in _colliderEntityMapping) {
            if (i.Value == biomeObject)
            {
				_colliderEntityMapping.Remove(i.Key);
                return;
            }
        }
	}

	private void Apply(IBiomeAffectedObject biomeObject, float weight)
	{
		EntityStats stats = biomeObject.GetEntityStats();

		for (int i = 0; i < _entityEffects.Count; i++)
		{
			EntityEffectSet effect = _entityEffects[i];
			// Sun effects are skipped at night, except for the zero-weight call that clears them.
			if (effect.Type == EClimateEffectorEffectType.Sun && !Singleton<TimeManager>.Instance.GetIsDay() && weight > 0f)
			{
				continue;
			}
			if (effect.Type == EClimateEffectorEffectType.LocalWind)
			{
				// LocalWind effects get the effector's current wind direction before each apply.
				effect.SetRaycastDir(LocalWind);
			}
			_entityEffects[i].Apply(stats, weight, CurrentLifetimeWeight);
		}
	}
}
