/*
 * Keeps a growing pool of beacon marker objects under a container and fills them from synced
 * arrays of positions and names. It listens for game-state changes and is enabled only in
 * ClientPending and ClientReady. While disabled, it ignores syncs and hides the container. Markers
 * are never destroyed: extra ones are deactivated and reused by later syncs.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeaconMarkerOverlay : Singleton<BeaconMarkerOverlay>
{
    public GameObject BeaconMarkerPrefab;

    private List<GameObject> _pooledMarkers;
    public GameObject Container;

    private bool _enabled;

    public override void Awake()
    {
        base.Awake();
        _pooledMarkers = new List<GameObject>();
        gameObject.SetActive(true);
        if (Container != null)
        {
            Container.SetActive(false);
        }
        // The overlay is on while the player joins and plays (the sync may come before ClientReady)
        // and disables itself whenever the game state leaves ClientReady.
        Singleton<GameManager>.Instance.OnGameStateChange += OnGameStateChange;
    }

    private void OnGameStateChange(EGameState oldState, EGameState newState)
    {
        if (newState == EGameState.ClientPending || newState == EGameState.ClientReady)
        {
            Enable();
        }
        else
        {
            Disable();
        }
    }

    /// <summary>
    /// Index i of both arrays describes one marker, so names must be at least as long as positions.
    /// For example, with 5 pooled markers and 3 positions, markers 0 to 2 are updated and shown and
    /// markers 3 to 4 are hidden.
    /// </summary>
    public void RPCBeaconMarkerSyncClient(Vector3[] positions, string[] names)
    {
        if (uLink.Network.isServer || !_enabled)
        {
            return;
        }
        for (var i = 0; i < positions.Length; i++)
        {
            // Grows the pool by one marker whenever a sync has more positions than there are
            // pooled markers.
            if (i >= _pooledMarkers.Count)
            {
                GameObject spawnedMarker = Instantiate(BeaconMarkerPrefab);
                spawnedMarker.transform.SetParent(Container.transform);
                // New markers start with their canvas renderer at half alpha.
                spawnedMarker.GetComponent<CanvasRenderer>().SetAlpha(.5f);
                _pooledMarkers.Add(spawnedMarker);
            }
            var marker = _pooledMarkers[i].GetComponent<BeaconMarker>();
            marker.CurrentPosition = positions[i];
            marker.CurrentName = names[i];
            _pooledMarkers[i].SetActive(true);
        }
        for (var i = positions.Length; i < _pooledMarkers.Count; i++)
        {
            _pooledMarkers[i].SetActive(false);
        }
    }

    public void Enable()
    {
        _enabled = true;
        if (Container != null)
        {
            Container.SetActive(true);
        }
    }

    public void Disable()
    {
        _enabled = false;
        if (Container != null)
        {
            Container.SetActive(false);
        }
    }
}
