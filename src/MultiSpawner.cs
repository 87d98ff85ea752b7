/*
 * Spawns random prefabs on the server inside the circular areas listed in Spawns, after an initial
 * wait and only while players are present. A countdown, optionally divided by player count, calls
 * SpawnItem, which picks a random prefab and area and drops it onto marked ground. The list of
 * spawned objects is pruned each frame so SpawnedLimit counts only live, active ones. FindObjects
 * runs once and is the hook subclasses use to seed that list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class MultiSpawner : HurtMonoBehavior
{
	public float SecondsPerSpawn = 5.0f;
	public float SpawnedLimit = 10.0f;
	public bool ChildToSelf = true;
	public bool ScaleToPlayerCount = true;
	public GameObject[] Objects;
	public List<Spawn> Spawns;
	public Vector3 Offset;
	public float InitialWaitTime = 60.0f;
	public int MinimumSpawnCount;

	[System.Serializable]
	public struct Spawn
	{
		public Vector3 Position;
		public float Range;
	}

	protected float NextSpawn = 0.0f;
	protected List<GameObject> SpawnedList;

	private float _spawnedTime;

	protected bool HasSearched;

	private void Awake()
	{
		SpawnedList = new List<GameObject>();
		NextSpawn = 0.0f;
	}

	private void OnDrawGizmosSelected()
	{
		if (Spawns == null) { return; }

		Gizmos.color = Color.green;
		foreach (var spawn in Spawns)
		{
			Gizmos.DrawWireSphere(spawn.Position, spawn.Range);
		}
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

		if (!HasSearched)
		{
			FindObjects();
		}

		int playerCount = GameManager.Instance.GetPlayerCount();

		if (playerCount == 0){return;}

		// Walks backwards so RemoveAt does not shift entries that are still to be checked.
		for (int i = SpawnedList.Count - 1; i >= 0; --i)
		{
			var spawn = SpawnedList[i];
			if (spawn == null || !spawn.activeSelf)
			{
				SpawnedList.RemoveAt(i);
			}
		}

		// Returning here before the countdown moves stops time from building up while the limit is
		// full.
		if (SpawnedList.Count >= SpawnedLimit) { return; }
		NextSpawn -= Time.deltaTime;
		while (NextSpawn < 0.0f)
		{
			if (SpawnedList.Count < SpawnedLimit)
			{
				SpawnItem();
			}

			if (ScaleToPlayerCount)
			{
				var spawnIn = SecondsPerSpawn / playerCount;
				NextSpawn += spawnIn;
			}
			else
			{
				NextSpawn += SecondsPerSpawn;
			}

			if (SpawnedList.Count < MinimumSpawnCount)
			{
				NextSpawn = 1.0f;
			}
		}
	}

	protected virtual void FindObjects()
	{
		HasSearched = true;
	}

	protected virtual void SpawnItem()
	{
		if (Objects == null || Objects.Length == 0) { return; }
		var spawn = Objects[Random.Range(0, Objects.Length)];
		if (spawn == null){return;}

		var dropPos = Spawns.Random();

		// Each of the 10 tries picks a point in the area's circle. For example, Position
		// (10,0,20), Range 5 and a unit-circle sample of (0.2,-0.4) start the ray at (11,1000,18).
		// Only hits on layer 21 whose collider has a GroundMarker are used.
		for (int i = 0; i < 10; i++)
		{
			Vector3 randomPoint = Random.insideUnitCircle * dropPos.Range;
			randomPoint = new Vector3(randomPoint.x, 1000.0f, randomPoint.y) + dropPos.Position;
			RaycastHit hit;
			if (Physics.Raycast(randomPoint, Vector3.down, out hit, 2000.0f, 1 << 21))
			{
				Debug.DrawLine(randomPoint, hit.point, Color.red, 5);
				var marker = hit.collider.gameObject.GetComponent<GroundMarker>();
				if (marker != null)
				{
					var rot = Quaternion.Euler(0, Random.Range(0, 360), 0);
					var posWithOffset = hit.point + Offset;
					GameObject spawned;
					// Prefabs with a network view are spawned through NetworkManager by name;
					// others are created locally.
					if (spawn.uLinkNetworkView() == null)
					{
						spawned = (GameObject)Instantiate(spawn, posWithOffset, rot);
						SpawnedList.Add(spawned);
					}
					else
					{
						spawned = Singleton<NetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, spawn.name, posWithOffset, rot, GameManager.GetSceneTime());
						SpawnedList.Add(spawned);
					}

					if (spawned != null && spawned.transform.parent == null && ChildToSelf)
					{
						spawned.transform.parent = transform;
					}
					break;
				}
			}
		}
	}

	public int GetSpawnedCount()
	{
		if (SpawnedList == null) { return 0; }
		return SpawnedList.Count;
	}

	public float GetNextSpawnTime()
	{
		return NextSpawn;
	}
}
