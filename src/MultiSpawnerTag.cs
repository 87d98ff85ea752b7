/*
 * Seeds the spawned list with every object already tagged Tag. If that meets MinimumSpawnCount,
 * the first spawn is delayed by SecondsPerSpawn.
 */
using UnityEngine;

public class MultiSpawnerTag : MultiSpawner
{
	public string Tag;

	protected override void FindObjects()
	{
		HasSearched = true;
		var ob = GameObject.FindGameObjectsWithTag(Tag);
		foreach (var o in ob)
		{
			SpawnedList.Add(o.gameObject);
		}
		if (SpawnedList.Count >= MinimumSpawnCount)
		{
			NextSpawn = SecondsPerSpawn;
		}
    }

    
}
