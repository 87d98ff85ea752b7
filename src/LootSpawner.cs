/*
 * Fills the level with networked loot caches on the server. After InitialWaitTime seconds it
 * collects every LootSpawnPoint once. From then on, a countdown scaled by player count calls
 * SpawnItem, which drops a random cache kind onto the ground under a random point, keeps caches at
 * least 3 units apart and fills each cache's inventory from a loot roll. Destroyed and inactive
 * caches are pruned from the tracked list, so SpawnedLimit counts only live ones.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

public class LootSpawner : HurtMonoBehavior
{
	public float SecondsPerSpawn = 5.0f;
	public float SpawnedLimit = 10.0f;
	public bool ChildToSelf = true;
	public Vector3 Offset;
	public float InitialWaitTime = 60.0f;
	public int MinimumSpawnCount = 20;

	private float _nextSpawn = 0.0f;
	private List<GameObject> _spawnedList;
	private List<LootSpawnPoint> _lootSpawnPoints;

	[System.Serializable]
	public struct LootProbablityPair
	{
		public ELootConfig LootConfig;
		public float Probability;
		public GameObject CacheObject;
	}

	public List<LootProbablityPair> Spawns;

	private float _spawnedTime = 0.0f;

	private bool _hasSearched = false;

	private void Awake()
	{
		_spawnedList = new List<GameObject>();
	}

	private void Update()
	{
		if (!uLink.Network.isServer)
		{
			return;
		}
		if (_spawnedTime < InitialWaitTime)
		{
			_spawnedTime += Time.deltaTime;
			return;
		}
		if (!_hasSearched)
		{
			FindObjectsInScene();
		}
		int playerCount = GameManager.Instance.GetPlayerCount();
		if (playerCount == 0){return;}
		_nextSpawn -= Time.deltaTime;
		// Each pass adds SecondsPerSpawn/playerCount, for example 5/2 = 2.5 seconds with two
		// players. While fewer than MinimumSpawnCount caches exist, the countdown is forced to 1
		// second whatever the player count.
		while (_nextSpawn < 0.0f)
		{
			_spawnedList.RemoveAll(x => x == null || !x.activeSelf);
			if (_spawnedList.Count < SpawnedLimit){SpawnItem();}
			var spawnIn = SecondsPerSpawn / playerCount;
			_nextSpawn += spawnIn;
			if (_spawnedList.Count < MinimumSpawnCount)
			{
				_nextSpawn = 1.0f;
			}
		}
	}

	private void FindObjectsInScene()
	{
		_hasSearched = true;
		_lootSpawnPoints = RefTrackedBehavior<LootSpawnPoint>.GetAll();
	}

	private LootProbablityPair GetRandomSpawn()
	{
		return Spawns.Random();
	}

	private void SpawnItem()
	{
		// _lootSpawnPoints is set only by FindObjectsInScene, which Update runs before it can
		// reach this call.
		if (Spawns == null || Spawns.Count == 0 || _lootSpawnPoints.Count == 0)
		{
			return;
		}

		LootSpawner.LootProbablityPair spawn = GetRandomSpawn();
		if (spawn.CacheObject.uLinkNetworkView() == null)
		{
			Debug.LogError("Item did not have NetworkView!");
			return;
		}

		for (int i = 0; i < 10; i++)
		{
			var spawnPoint = _lootSpawnPoints.Random();
			var pos = spawnPoint.transform.position;
			RaycastHit hit;

			// Casts 10 units down against layer 21 only. A miss or a nearby cache uses up one of
			// the 10 tries.
			if (Physics.Raycast(pos, Vector3.down, out hit, 10.0f, 1 << 21))
			{
				//Make sure no cache already exists near this point
				Debug.DrawLine(pos, hit.point, Color.red, 5);
				bool cacheAlreadyNear = false;
				var surrounding = Physics.OverlapSphere(hit.point, 3.0f);
				foreach (var col in surrounding)
				{
					if (col.gameObject.name.Contains("LootCache"))
					{
						cacheAlreadyNear = true;
					}
				}

				if (cacheAlreadyNear)
				{
					//Try again
					continue;
				}

				var rot = Quaternion.Euler(0, Random.Range(0, 360), 0);
				var posWithOffset = hit.point + Offset;
				var spawned = Singleton<NetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, spawn.CacheObject.name, posWithOffset, rot, GameManager.GetSceneTime());
				_spawnedList.Add(spawned);

				if (spawned == null)
				{
					Debug.LogError("Failed to instantiate cache object!");
					return;
				}

				if (spawned.transform.parent == null && ChildToSelf)
				{
					spawned.transform.parent = transform;
				}

				IStorable inv = spawned.GetComponentByInterface<IStorable>();
				if (inv == null || inv.Equals(null))
				{
					Debug.LogError("Cache object has no inventory!");
					return;
				}

				ItemInstance[] generatedItems = LootCalculator.Instance.RollConfig(spawn.LootConfig).ToArray();
				// Capacity is sized to exactly the number of rolled items before they are given.
				inv.Capacity = generatedItems.Length;
				for (int j = 0; j < generatedItems.Length; j++)
				{
					Singleton<GlobalItemManager>.Instance.GiveItem(generatedItems[j].Item, generatedItems[j].StackSize, inv);
				}
				break;
			}
		}
	}
}
