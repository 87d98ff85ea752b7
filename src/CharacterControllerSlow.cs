using System;
using UnityEngine;

/// <summary>
/// Collisions are left to CharacterController.Move. The ground cast here only decides snapping and
/// the grounded flag.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class CharacterControllerSlow : NetworkEntityComponentBase, ICharacterControllerGrounded
{
    private const int GroundMask = -1225453569;

    // Hack
    private Transform _transform;
    private CharacterController _characterController;
    public Component LastGroundedObject;

    private bool _isGrounded;
    private Vector3 _velocity;
    public float PullDownOffset = 0.2f;
    public float StepHeight = 0.5f;													// How high up we can step on stairs
    public float StepRadiusIncrease = 0.2f;
    public float PositionToFeetYDistance = 0;
    public float MinLeavingVelocity = 5;
    private float _radius;
    private Vector3 _lastHitLocation;
    private int _countDown;

    public void Awake()
    {
        this._transform = transform;
        this._characterController = GetComponent<CharacterController>();
        // Radius is read once. A later change to the controller radius is not seen by the ground
        // cast.
        this._radius = _characterController.radius;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
    }

    public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane)
    {
        var playerPosition = _transform.position;
        // Reset before the move because OnControllerColliderHit, raised during
        // CharacterController.Move, updates both.
        _isGrounded = false;
        _velocity = velocity;

        // Initial ground plane is up. If we hit nothing, this is the result
        float hitPoint;
        IsGrounded = GroundCast(playerPosition, out groundPlane, out hitPoint, GroundMask);
        var yDif = hitPoint;

        // This effectively flips the magnetism. Only do the pulldown if we are not moving away from it.
        var velocityDotGround = Vector3.Dot(_velocity, groundPlane);
        var moveDownAmount = Vector3.zero;

        // If we are moving downards, then project the velocity
        float yDiff = playerPosition.y + PositionToFeetYDistance - yDif;
        // Moving away from the ground plane faster than MinLeavingVelocity ends grounding and
        // skips the pull-down, so jumps are not snapped back.
        var isMovingHigh = (velocityDotGround > MinLeavingVelocity);

        // this sets us as grounded and stops us from pulling down if we are above ground but below our step height
        if (!isMovingHigh)
        {
            if (IsGrounded)
            {
                // When grounded, it snaps only with the feet below the ground. When airborne, feet
                // up to 0.1 above the ground still snap and count as grounded.
                if (yDiff < 0)
                {
                    // Only the y offset is added to the move, so CharacterController still
                    // resolves collisions for the snap.
                    moveDownAmount = new Vector3(playerPosition.x, yDif - PositionToFeetYDistance, playerPosition.z) - playerPosition;
                    _velocity = Mathfx.QuakeClip(_velocity, groundPlane, 1f + 0.011f);
                }
            }
            else
            {
                if (yDiff < 0.1f)
                {
                    moveDownAmount = new Vector3(playerPosition.x, yDif - PositionToFeetYDistance, playerPosition.z) - playerPosition;
                    _velocity = Mathfx.QuakeClip(_velocity, groundPlane, 1f + 0.011f);
                    IsGrounded = true;
                }
            }
        }
        else
        {
            IsGrounded = false;
        }

        // After collisions were switched off, the next two Moves return without moving, and
        // collisions come back on the third. A disabled controller never moves.
        if (!this._characterController.detectCollisions)
        {
            if (!this._characterController.enabled) { return _velocity; }
            if (this._countDown > 0) { this._countDown--; return _velocity; }
            this._characterController.detectCollisions = true;
        }

        this._characterController.Move(_velocity * deltaTime + moveDownAmount);
        this._countDown = 2;
        return _velocity;
    }

    public EMaterialType GetGroundedMaterial()
    {
        if (LastGroundedObject == null) { return EMaterialType.Dirt; }
        var material = GetMaterial(LastGroundedObject, _lastHitLocation);
        return material;
    }

    public Vector3 GetGroundVelocity()
    {
        if (LastGroundedObject != null)
        {
            // Uses the point velocity of the nearest Rigidbody on the ground object or its
            // ancestors at the last contact, so spinning platforms carry the rotation too.
            var body = LastGroundedObject.transform.GetComponentInAncestors<Rigidbody>();
            if (body != null)
            {
                var velocity = body.GetPointVelocity(_lastHitLocation);
                return velocity;
            }
                
        }
        return Vector3.zero;
    }

    public void SetHeight(float p)
    {
        _characterController.height = p;
    }

    /// <summary>
    /// Every contact during CharacterController.Move clips _velocity, and Move returns the clipped
    /// value.
    /// </summary>
    public void OnControllerColliderHit(ControllerColliderHit hit)
	{
		if (hit.normal.y > 0.7f && !_isGrounded) 
		{ 
			_isGrounded = true;
		}

		// Because the player can hit two planes, inverting the velocity and bouncing him back the way he came, we only
		// want to clip the velocity
        _velocity = Mathfx.QuakeClip(_velocity, hit.normal, 1f);
	}

    public EMaterialType GetMaterial(Component component, Vector3 hit)
    {
        var terrain = component.GetComponent<Terrain>();
        // Terrain uses the splat at the contact x/z. Anything else uses a MaterialConfig on the
        // collider or its ancestors, falling back to Dirt.
        if (terrain != null) { return SplatManager.Instance.SplatTypeOnTerrainAt(hit.xz(), terrain); }

        var config = component.GetComponent<Collider>().transform.GetComponentInAncestors<MaterialConfig>();
        if (config != null) { return config.Material; }
        return EMaterialType.Dirt;
    }

    private bool GroundCast(Vector3 currentPosition, out Vector3 groundPlane, out float hitPoint, int mask)
	{
		// Slightly increase the length the rays so that falling works better. Because we move the position up, we need to increase the length
		// of the rays to compensate
        var playerPos = currentPosition + Vector3.up * (StepHeight + 2 * _radius + 1f);
		
		// Initial ground plane is up. If we hit nothing, this is the result
        groundPlane = Vector3.up;
        // With -9999, yDiff in Move becomes large and positive, so a miss never snaps.
        hitPoint = -9999f;
        var feetY = currentPosition.y + PositionToFeetYDistance;

        var dir = Vector3.down;
        // Cast the capsule down to see if we have hit anything
        RaycastHit hit;
        // Cast origin is StepHeight + 2 * radius + 1 above the position (2.5 for StepHeight 0.5
        // and radius 0.5), and the cast length is StepHeight + 6 * radius.
        if (Physics.SphereCast(playerPos, _radius + StepRadiusIncrease, dir, out hit, StepHeight + _radius * 6, mask))
        {
            // Recorded on any hit, even when the cast ends up returning false, so material and
            // ground velocity follow the last surface seen.
            LastGroundedObject = hit.collider;
            _lastHitLocation = hit.point;
            
            // if we really are not on the step, try to cast again with a slightly smaller radius
            if (hit.point.y > feetY + StepHeight && !Physics.SphereCast(playerPos, _radius - StepRadiusIncrease, dir, out hit, _radius * 4 + 1, mask))
            {
                return false;
            }

            LastGroundedObject = hit.collider;
            _lastHitLocation = hit.point;
            // if the y is close to the surface normal (so not a cylinder or wall with some weird raise)
            // and we're hitting the track, always pull down to the track
            if (hit.normal.y > 0.7f)
            {
                if (hit.point.y <= currentPosition.y + PositionToFeetYDistance)
                {
                    groundPlane = hit.normal;
                    hitPoint = hit.point.y;
                    return false;
                }
            }

            // Since what we've hit is not the track, check to see if we have a
            // flat neighbor thats at a similar y level to the track.
            // This helps when walking from sloped track to concrete ground, causing stairstepping of the collision capsule
            var neighbor = hit.point - playerPos;
            var neighborFlat = new Vector3(neighbor.x, 0, neighbor.z);
            neighborFlat.Normalize();
            RaycastHit neighborHit;
            if (hit.collider.Raycast(new Ray(hit.point + neighborFlat * 0.1f + Vector3.up, Vector3.down), out neighborHit, 1.5f))
            {
                if (neighborHit.normal.y > 0.7f)
                {
                    if (neighborHit.point.y >= feetY - PullDownOffset)
                    {
                        // if the angles are close, use the interpolated hit distance (glitchy otherwise)
                        if (Math.Abs(hit.normal.y - neighborHit.normal.y) < .05f)
                        {
                            var pntY = playerPos.y - hit.distance - (_radius + StepRadiusIncrease);
                            groundPlane = hit.normal;
                            hitPoint = pntY;
                        }
                        else
                        {
                            groundPlane = neighborHit.normal;
                            hitPoint = neighborHit.point.y;
                        }

                        return true;
                    }
                }
            }

            if (hit.normal.y > 0.7f)
            {
                if (hit.point.y >= feetY)
                {
                    groundPlane = hit.normal;
                    hitPoint = hit.point.y;
                    return true;
                }
            }
        }

        // Nothing found (the ground is not directly below us but no explosions have happened) and then return the fact that we
        // have not hit anything. It is up to the user to handle this
        return false;
    }
}
