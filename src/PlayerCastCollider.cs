/*
 * Moves one shared capsule collider to a candidate player position and raycasts against that
 * collider alone.
 */
using UnityEngine;

public class PlayerCastCollider : Singleton<PlayerCastCollider>
{
    private CapsuleCollider _collider;

    private Transform _transform;

    public override void Awake()
    {
        base.Awake();
        _collider = GetComponent<CapsuleCollider>();
        _transform = transform;
    }

    public bool CastPlayer(Vector3 position, Vector3 origin, Vector3 direction)
    {
        _transform.position = position;

        RaycastHit hit;
        var distance = direction.magnitude;
        // The direction is normalized and its length becomes the maximum distance, so only hits
        // between origin and origin plus direction count.
        return _collider.Raycast(new Ray(origin, direction/distance), out hit, distance);
    }
}
