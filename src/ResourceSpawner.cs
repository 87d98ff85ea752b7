/*
 * Periodically spawns random prefabs on marked ground around the spawner, but only on the server.
 * Update runs a countdown and keeps a list of live spawns; each tick it prunes destroyed or
 * inactive entries and spawns one more while the list is under SpawnedLimit. SpawnItem raycasts
 * down at random points inside a circle or box, accepts hits on GroundMarker colliders with a
 * height-based chance, and instantiates either locally or over the network.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ResourceSpawner : HurtMonoBehavior {

    public GameObject[] Objects;
    public float SecondsPerSpawn = 5;
    public float SpawnRange = 2000;
    public float SpawnedLimit = 10;
    public bool UseRange;
    public Bounds SpawnBounds;
    public bool ChildToSelf = true;

    private float _nextSpawn;
    private List<GameObject> _spawnedList = new List<GameObject>();
    public bool RandomRotation;
    public bool UseProbabilty;
    public float TargetHeight;
    public float LowestProbabiltyHeight;
    public float LowestProbability;
    public bool LimitToNavMesh; // If true, will move spawned to nearest node in navigation graph

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;

        if (UseRange)
            Gizmos.DrawWireSphere(transform.position, SpawnRange);
        else
            Gizmos.DrawWireCube(SpawnBounds.center, SpawnBounds.size);
    }

    public override void OnNetInstantiate()
    {
        
    }

    private void Update()
    {
        if (!uLink.Network.isServer) return;

        _nextSpawn -= Time.deltaTime;

        // A while loop, not an if, so a long frame that overshoots several intervals performs all
        // the missed spawn checks.
        while (_nextSpawn < 0)
        {
            // Destroyed or deactivated spawns stop counting toward the limit, so that they can be
            // replaced.
            _spawnedList.RemoveAll(x => x == null || !x.activeSelf);

            if (_spawnedList.Count < SpawnedLimit) SpawnItem();

            _nextSpawn += SecondsPerSpawn;
        }
    }

    private void SpawnItem()
    {
        if (Objects == null || Objects.Length == 0) return;

        var o = Objects[UnityEngine.Random.Range(0, Objects.Length)];
        if (o == null) return;

        // Up to ten random points are tried per spawn, and a spawn is skipped silently if none of
        // them qualifies.
        for (int i = 0; i < 10; i++)
        {
            Vector2 rand = UnityEngine.Random.insideUnitCircle*SpawnRange;
            
            if (!UseRange)
            {
                rand = new Vector2(SpawnBounds.center.x + UnityEngine.Random.Range(-SpawnBounds.extents.x, SpawnBounds.extents.x), SpawnBounds.center.z + UnityEngine.Random.Range(-SpawnBounds.extents.z, SpawnBounds.extents.z));
                // Box points are in world space, but the ray origin below adds transform.position,
                // so the point is converted to an offset from the spawner.
                rand -= new Vector2(transform.position.x, transform.position.z);
            }

            RaycastHit hit;
            // The ray starts 1000 above the spawner's height at the sampled point and reaches 2000
            // down, hitting only layer 21.
            if (Physics.Raycast(new Vector3(rand.x, 1000, rand.y) + transform.position, Vector3.down, out hit, 2000, 1 << 21))
            {
                Debug.DrawLine(new Vector3(rand.x, 1000, rand.y) + transform.position, hit.point, Color.red, 5);
                var mark = hit.collider.gameObject.GetComponent<GroundMarker>();
                if (mark != null)
                {
                    // InverseLerp clamps, so heights at or below LowestProbabiltyHeight get
                    // LowestProbability, and heights at or above TargetHeight get 1. With 0.2, 0
                    // and 100, a hit at 50 gives 0.6.
                    var prob = Mathf.Lerp(LowestProbability, 1, Mathf.InverseLerp(LowestProbabiltyHeight, TargetHeight, hit.point.y));

                    if (UnityEngine.Random.value <= prob || !UseProbabilty)
                    {
                        var rot = RandomRotation || true ? Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0) : Quaternion.identity;

                        var pos = LimitToNavMesh ? (Vector3) AstarPath.active.GetNearest(hit.point) : hit.point;

                        GameObject spawned;
                        // Prefabs without a uLink network view are instantiated locally, and the
                        // others go through the network manager, so clients receive them too.
                        if (o.uLinkNetworkView() == null)
                        {
                            spawned = (GameObject)Instantiate(o, pos ,rot);
                            _spawnedList.Add(spawned);
                        }
                        else
                        {
                            spawned = Singleton<NetworkManager>.Instance.NetInstantiate(uLink.NetworkPlayer.server, o.name, pos, rot, GameManager.GetSceneTime());
                            _spawnedList.Add(spawned);
                        }

                        // Only unparented spawns are attached, so a parent the network
                        // instantiation has already assigned is kept.
                        if(spawned != null && spawned.transform.parent == null && ChildToSelf) spawned.transform.parent = transform;
                        break; // break early
                    }
                }
            }
        }
    }
}
