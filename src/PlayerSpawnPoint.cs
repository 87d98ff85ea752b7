/*
 * Marks a tracked player spawn location; in the editor a blue 1×2×1 wire box is drawn standing on
 * it.
 */
using UnityEngine;

public class PlayerSpawnPoint : RefTrackedBehavior<PlayerSpawnPoint>
{

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(transform.position + Vector3.up, new Vector3(1f, 2f, 1f));
    }

    private void Start()
    {

    }

    private void Update()
    {

    }
}
