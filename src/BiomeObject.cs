/*
 * Links a networked entity to the biome system. On the server it asks BiomeManager to apply
 * effects once in NetworkStart and again on every slow update. It also re-raises its EntityStats
 * Die event as OnEntityDie, passing itself. OnDestroy removes both the Awake subscription and
 * every OnEntityDie listener.
 */
using UnityEngine;

[RequireComponent(typeof(EntityStats))]
public class BiomeObject : SlowUpdater, IBiomeAffectedObject
{
	private BiomeManager _biomeManager;

	private EntityStats _entityStats;

	private BiomeEvent _onEntityDie;

	private void Awake()
	{
		_onEntityDie = new BiomeEvent();
		_entityStats = GetComponent<EntityStats>();

		_entityStats.OnEventPublished += EntityStatsOnOnEventPublished;
	}

	private void EntityStatsOnOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
	{
		if (eventData.EventType == EEntityEventType.Die)
		{
			OnEntityDie.Invoke(this);
		}
	}

	public override void NetworkStart()
	{
		base.NetworkStart();
		// SlowUpdate uses this cached manager, so NetworkStart has to set it before any server
		// update runs.
		_biomeManager = BiomeManager.Instance;
		if (uLink.Network.isServer)
		{
			_biomeManager.UpdateEffectsOnEntity(this);
		}
		
	}

	public Vector3 GetPosition()
	{
		return transform.position;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public EntityStats GetEntityStats()
	{
		return _entityStats;
	}

	public BiomeEvent OnEntityDie
	{
		get { return _onEntityDie; }
	}

	public override float SlowUpdate(float delta)
	{
		if (uLink.Network.isServer)
		{
			_biomeManager.UpdateEffectsOnEntity(this);
			return 10.0f;
		}
		return 0;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (_entityStats)
		{
			_entityStats.OnEventPublished -= EntityStatsOnOnEventPublished;
		}

		if (_onEntityDie != null)
		{
			_onEntityDie.RemoveAllListeners();
		}
	}
}
