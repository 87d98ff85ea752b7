/*
 * Scatters networked copies of one prefab across the terrain on the server, weighted by a
 * grayscale probability map. When the game enters Hosting it measures the terrain grid and enables
 * Update. Update's randomized countdown starts SpawnItem coroutines while the tracked count is at
 * or below SpawnedLimit. SpawnItem picks normalized map coordinates until one passes DoRoll, lands
 * on ground with a GroundMarker and is flat enough, then spawns half a unit above the hit.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding;

using UnityEngine;
using Utility;

public class ProbabilityBasedResourceSpawner : HurtMonoBehavior
{
	public UnityEngine.GameObject Object;
	[Tooltip("The range of random wait between spawns")]
	public Vector2 SpawnWaitTime = new Vector2(5.0f, 10.0f);
	public bool ParentToSpawner = true;
	public float SpawnedLimit = 10.0f;
	private float _nextSpawn;
	public Texture2D ProbabilityMap;
	private readonly List<UnityEngine.GameObject> _spawnedList;
	private TerrainGrid _terrainGrid;
	private float _totalSize = 0.0f;
	public float GradientLimit = 0.5f;
	public bool RandomRotation;
	public bool SpawnOnStart;
	public bool LimitToNavmeshAreas;

	private bool _isInit = false;

	public ProbabilityBasedResourceSpawner()
	{
		_spawnedList = new List<UnityEngine.GameObject>();
	}

	private void Awake()
	{
		Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
	}

	private void OnGameStateChange(EGameState oldState, EGameState newState)
	{
		if (newState != EGameState.Hosting) { return; }
		_terrainGrid = new TerrainGrid(FindObjectsOfType<Terrain>());
		if (_terrainGrid.TerrainList.Count > 0)
			_totalSize = _terrainGrid.GridWidth *  _terrainGrid.TerrainList[0].terrainData.size.x;
		else
			_totalSize = 0;

		if (SpawnOnStart)
		{
			StartCoroutine(InitSpawn());
		}

		if (ProbabilityMap == null)
		{
			Debug.LogWarning("Probability map was null. Assuming uniform probability.");
		}
		_isInit = true;
	}

	private bool DoRoll(Vector2 normalCoords)
	{
		// A pixel with grayscale 0.3 passes when rand is at most 0.3, about 30% of rolls. Without
		// a map, each point has an even chance.
		var rand = Random.value;
		if (ProbabilityMap == null)
		{
			return Random.value > 0.5f;
		}
		var px = this.ProbabilityMap.GetPixelBilinear(normalCoords.x, normalCoords.y);
		var gs = px.grayscale;
		if (gs < rand) { return false; }

		return true;
	}

	private void Update()
	{
		if (!uLink.Network.isServer || !_isInit) { return; }
		_nextSpawn -= Time.deltaTime;
		while (_nextSpawn < 0.0f)
		{
			_spawnedList.RemoveAll(x => x == null || !x.activeSelf);
			if (_spawnedList.Count <= SpawnedLimit)
			{
				StopCoroutine(SpawnItem());
				StartCoroutine(SpawnItem());
			}
			_nextSpawn += Random.Range(SpawnWaitTime.x, SpawnWaitTime.y);
		}
	}

	private IEnumerator InitSpawn()
	{
		// With SpawnedLimit 10, this starts 5 spawn coroutines, one per frame.
		for (int i = 0; i < SpawnedLimit / 2; ++i)
		{
			StartCoroutine(SpawnItem());
			yield return null;
		}
	}

	private IEnumerator SpawnItem()
	{
		while (true)
		{
			var normalCoords = new Vector2(Random.value, Random.value);
			if (!DoRoll(normalCoords))
			{
				// A failed roll retries at once, in the same frame.
				continue;
			}
			Vector3 spawnPos = _terrainGrid.Position + new Vector3(_totalSize * normalCoords.x, 0, _totalSize * normalCoords.y);

			RaycastHit hit;
			if (Physics.Raycast(new Vector3(spawnPos.x, 1000.0f, spawnPos.z), Vector3.down, out hit, 2000.0f))
			{
				var spawnPoint = hit.point;
				// normal.y is the cosine of the slope, so the default 0.5 rejects ground steeper
				// than 60 degrees and retries on the next frame.
				if (hit.normal.y < GradientLimit)
				{
					yield return null; continue;
				}

				if (LimitToNavmeshAreas)
				{
					// Moves the point to the nearest A* graph node.
					spawnPoint =  (Vector3)AstarPath.active.GetNearest(hit.point);	
				}

				//Check marker
				var groundMarker = hit.collider.gameObject.GetComponent<GroundMarker>();
				if (groundMarker == null)
				{
					yield return null; continue;
				}
				
				var rotation = RandomRotation ? Random.rotation : Quaternion.identity;
				var go=  Singleton<NetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, Object.name, spawnPoint + Vector3.up / 2.0f, rotation, GameManager.GetSceneTime());
				_spawnedList.Add(go);
				if (ParentToSpawner)
				 	go.transform.parent = transform;
				yield break;
			}
		}
	}  
}
