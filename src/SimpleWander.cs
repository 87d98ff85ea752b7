using System;

using uLink;

using UnityEngine;

public class SimpleWander : UnityEngine.MonoBehaviour {
    private Transform _transform;
    private Vector3 _currentVector;
    public float Speed = 0.01f;
    public float RateOfChange = 0.000001f;

    private void Start() {
        // Clients skip both setup and movement, so _transform is only assigned where this runs.
        if (uLink.Network.isClient) return;

        _currentVector = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized;

        _transform = transform;
    }

    private void Update() {
        if (uLink.Network.isClient) return;

        // Random.Range is -1 to 1 on x and z, so each nudge to the heading points in any horizontal direction.
        _currentVector += new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f)).normalized * RateOfChange;
        _transform.Translate(_currentVector * Speed);
    }
}
