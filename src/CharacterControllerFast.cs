using UnityEngine;
using System.Collections.Generic;
using System;

#if DUPLICATE_OF_CORE_TYPE
public interface ICharacterControllerGrounded
{
    Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane);

    EMaterialType GetGroundedMaterial();
    Vector3 GetGroundVelocity();

    void SetHeight(float p);
}
#endif

/// <summary>
/// Ground mover that runs its own capsule and sphere casts against GroundMask and writes the
/// transform directly. No CharacterController is involved.
/// </summary>
public class CharacterControllerFast : NetworkEntityComponentBase, ICharacterControllerGrounded
{
    private const int GroundMask = -17035265;

    // Hack
    private Transform _transform;

    private Vector3 _point1;
    private Vector3 _point2;

    private Vector3 _gizmoLoc;
    private Vector3 _gizmoLoc2;

    /// <summary>
    /// Normals of the surfaces touched during one Move. Created once with room for 20 and cleared
    /// each Move, so the collision loop does not allocate.
    /// </summary>
    private List<Vector3> _hitPlanes;

	public float Radius = 0.5f;															// Size of the RigidBody
	public float StepRadiusIncrease = 0.2f;												// Change this value if you want the player to only be able to step over smaller/higher ledges (it is how much the length of the ray to do step-ups is, too)
	public float StepHeight = 0.1f;														// How steep can the steps be that the player can walk up? A value of 2 would mean that the step must be of height 2 or greater
	public float OvershootAmount = 0.5f;												// Amount to make the cast longer by when first doing the capsule cast (increasing this will help prevent against the player being able to fall off the edge of platforms)
	public Vector3 Center = new Vector3(0.0f, 0.93f, 0.0f);								// local space offset relative to transform
	public float Height = 1.7f;															// Height of the body
	public float GroundCastOffset = 0.2f;												// Slightly offset the cast because the collision on the stairs and going up slight hills could occur because of the radius causing the cast to be off
	public int NumBumps = 4;															// How many times we want to test and bump the player after moving. Higher another causes diminishing returns, but helps get out of wacky situations
	public float PullDownOffset = .2f;													// The raycast offset from the player's feet while trying to pull the player down. This will change depending on the type of enviroment you expect

	public CharacterControllerFast()
	{
        _hitPlanes = new List<Vector3>(20);
	}

	private void Start()
	{
		_transform = transform;
	}

	private void OnDrawGizmosSelected()
	{
		CalculateCapsulePoints();
        Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(_gizmoLoc, Radius);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(_gizmoLoc2, Radius + StepRadiusIncrease);
	}

    /// <summary>
    /// Move reads _transform and the capsule points, so both must be set here or in Start before
    /// the first Move.
    /// </summary>
    protected override void NetworkStart()
    {
        base.NetworkStart();
        _transform = transform;
        CalculateCapsulePoints();
    }

	
	// calculate _point1, _point2 based off our height
	public void CalculateCapsulePoints()
	{
		// With the defaults (Center.y 0.93, Height 1.7, Radius 0.5): _point1.y = 1.28, _point2.y =
		// 0.58, capsule bottom 0.08 above the position. Call this again after changing Center,
		// Height or Radius, because SetHeight does not.
		_point1 = Center + new Vector3(0, ((Height / 2) + (-Radius)), 0);
		_point2 = Center + new Vector3(0, ((-Height / 2) + Radius), 0);
	}
	
	public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane)
    {
        var leftoverTime = deltaTime;

		// Down cast for ground. If we find it, then we will move the player right to where he should be
        var playerPosition = _transform.position;
        float hitPoint;
        IsGrounded = GroundCast(playerPosition, velocity, out groundPlane, out hitPoint, GroundMask);
        var yDif = hitPoint;
        // Feet target is position.y + _point2.y - Radius - GroundCastOffset, which is -0.12 with
        // the defaults. It snaps only when off by more than 0.1, and only when not moving up, so a
        // jump is not pulled back down.
        if (IsGrounded && Math.Abs((playerPosition.y + (_point2.y - Radius - GroundCastOffset)) - yDif) > 0.1f)
        {
            if (velocity.y <= 0)
            {
                playerPosition = new Vector3(playerPosition.x, yDif - (_point2.y - Radius - GroundCastOffset), playerPosition.z);
            }
        }

		// If we are moving downards, then project the velocity
        if (IsGrounded && velocity.y < 0 && yDif > playerPosition.y + (_point2.y - Radius - GroundCastOffset + 0.01f))
		{
            _hitPlanes.Add(groundPlane);
            velocity = Mathfx.QuakeClip(velocity, groundPlane, 1f);
		}

        var shortest = 0f;
		_hitPlanes.Clear();

        // Without this return, the division by movementStepLength below would yield a NaN
        // direction. On this path the snapped position from above is not written to the transform.
        if (velocity == Vector3.zero)
        {
            return Vector3.zero;
        }

        // Run collision a max NumBumps times
        for (var i = 0; i < NumBumps; i++)
		{
			// Capsule cast to see if we have hit a collider
            var movementStep = velocity * leftoverTime;
			var movementStepLength = movementStep.magnitude;
            var movementDirection = movementStep / movementStepLength;
            RaycastHit hit;
            float hitFraction;
            if (FixCapsuleCast(playerPosition + _point1, playerPosition + _point2, Radius, movementDirection, out hit, movementStepLength, GroundMask))
            {
                // FixCapsuleCast can return a distance down to -2 * radius. A negative fraction
                // moves the player back along the direction and makes leftoverTime grow.
                hitFraction = (hit.distance / movementStepLength);
            }
            else
            {
                // we didn't hit anything, move and leave
                playerPosition += movementStep;
                break;
            }
            
            var distanceTraveled = movementStep * hitFraction;

			// Move us up right till we hit somewhere
			playerPosition += distanceTraveled;			
			
			// Decrease the leftover time by the percentage of the movement we had left at the time of the cast
			leftoverTime -= leftoverTime * hitFraction;

			// maintain a record of the number of planes we hit in this loop
			var j = 0;
            j = 0;
		    while (j < _hitPlanes.Count)
		    {
                // A normal within about 8° (dot > 0.99) of a stored plane counts as that plane.
                // Velocity is nudged out along it and the next bump starts without a new
                // projection.
                if (Vector3.Dot(hit.normal, _hitPlanes[j]) > 0.99f)
                {
                    velocity += hit.normal;
                    break;
                }
		        j++;
		    }

		    // If we hit an already hit plane, move onto the next bump
            if (j < _hitPlanes.Count) { continue; }
            
            _hitPlanes.Add(hit.normal);	

			// Loop through all the planes we have hit
			// If we are moving into a plane, then project the velocity
            j = 0;
            while (j < _hitPlanes.Count)
            {
                var dot = Vector3.Dot(velocity, _hitPlanes[j]);
				// Planes the velocity leaves, or meets at dot >= 0.1, need no projection.
				if (dot >= 0.1f) 
				{
					j++;
					continue; 
				}

				// Record the shortest projection
                if (-dot > shortest)
                {
                    shortest = -dot;
				}

				// Project velocity onto the ground. _hitPlanes[j] will be the ground normal if we are airborne or penetrating into a wedge/crease 
				// created by the ground and another plan
                var newVelocity = Mathfx.QuakeClip(velocity, _hitPlanes[j], 1 + 0.001f);

				// Go through every hit plane
                for (var k = 0; k < _hitPlanes.Count; k++)
                {
                    // If we encounter a plane where the projected velocity then don't bother with the rest of the stuff
                    if (k == j)
                    {
                        continue;
                    }

                    // If the projected velocity is moving into any plane we have hit
					if (Vector3.Dot(newVelocity, _hitPlanes[k]) >= 0.1f) 
					{ 
						continue; 
					}

					// We are penetrating a crease or wedge. Project the velocity onto the new plane	
                    newVelocity = Mathfx.QuakeClip(newVelocity, _hitPlanes[k], 1 + 0.001f) ;
					
					// Projecting velocity onto the new plane causes us to penetrate the old one, so move back along the line created
					// by the two planes intersecting
                    if (Vector3.Dot(newVelocity, _hitPlanes[j]) >= 0) 
					{ 
						continue; 
					}
					
					// Find the line created by the wedge/crease
                    var slideLineDirection = Vector3.Cross(_hitPlanes[j], _hitPlanes[k]);
					slideLineDirection.Normalize();					

					// Project the veloicty so that the next time we are moving done the correct line
                    var dotVelocityDirection = Vector3.Dot(slideLineDirection, velocity);
					// Keeps only the part of the original velocity that lies along the crease.
					newVelocity = slideLineDirection * dotVelocityDirection;

					// Double check with the other hitPlanes to make sure we don't penetrate
                    for (var l = 0; l < _hitPlanes.Count; l++)
                    {
                        if (l == j || l == k)
                        {
                            continue;
                        }

                        // A third plane still blocks the crease, which means a corner. Motion
                        // stops at the position reached so far.
                        if (Vector3.Dot(newVelocity, _hitPlanes[l]) < 0.1f)
                        {
							// If we are here, then somehow we still penetrated another plane, so stop moving and get out
							velocity = Vector3.zero;
							SetPosition(playerPosition);
							return velocity; 
                        }
                    }
                }

				// We've reached here, so use the velocity projected onto the first plane we moved into
				velocity = newVelocity;
				// Each bump resolves only the first plane being entered; any others are handled on
				// later bumps.
				break;
			}
		}

        // Last chance for one more collision check if necessary because we moved into another collider without detecting at the last bump as capsulcast will cast slightly ahead of us
        if (Physics.CheckSphere(playerPosition + _point1, Radius - 0.01f, GroundMask) ||
            Physics.CheckSphere(playerPosition + _point2, Radius - 0.01f, GroundMask))
        {
            var castStart = playerPosition + _point2;
            RaycastHit wallOWallhit;
            for (var angle = 0; angle < 360; angle += 720 / 36)
            {
                var direction = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
                if (Physics.SphereCast(castStart - direction * 0.2f, Radius, direction, out wallOWallhit, 0.2f, GroundMask))
                {
                    // Puts the bottom sphere centre one Radius out from the contact, on the line
                    // back to that centre. Subtracting _point2 converts that back to the transform
                    // position.
                    playerPosition = wallOWallhit.point + (playerPosition + _point2 - wallOWallhit.point).normalized * Radius - _point2;
                    Debug.Log("correcting " + wallOWallhit.distance);
                    break;
                }
            }

            // if they are still colliding, reset back to position prior to move until we can figure out what's happening
            if (Physics.CheckSphere(playerPosition + _point1, Radius - 0.01f, GroundMask) ||
                Physics.CheckSphere(playerPosition + _point2, Radius - 0.01f, GroundMask))
            {
                DebugHelper.Dump("Still Hit", 3, DebugLoggingLevel.High);
                // Still overlapping, so the transform stays where Move started. The clipped
                // velocity is still returned.
                playerPosition = _transform.position;
            }
        }

        SetPosition(playerPosition);
		
		return velocity;
    }

    /// <summary>
    /// This mover always reports Dirt and zero ground velocity.
    /// </summary>
    public EMaterialType GetGroundedMaterial()
    {
        return EMaterialType.Dirt;
    }

    public Vector3 GetGroundVelocity()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Ignored here; the capsule keeps the Height set on the component.
    /// </summary>
    public void SetHeight(float p)
    {
        
    }

	// Ground Cast which will attempt to keep the player stuck to the ground is they are able to be
	private bool GroundCast(Vector3 currentPosition, Vector3 motorDirection, out Vector3 groundPlane, out float hitPoint, int mask)
	{
		// Slightly increase the length the rays so that falling works better. Because we move the position up, we need to increase the length
		// of the rays to compensate
        var playerPos = currentPosition + _point2 + Vector3.up * (StepHeight + 2 * Radius);

        _gizmoLoc = _transform.position + _point2;
        _gizmoLoc2 = playerPos + Vector3.down * (StepHeight + Radius * 4);

		// Initial ground plane is up. If we hit nothing, this is the result
        groundPlane = Vector3.up;
        hitPoint = 0f;

	    // Same feet height the snap in Move aims for.
	    var feetY = currentPosition.y + _point2.y - Radius - GroundCastOffset;

        {
            // Cast the capsule down to see if we have hit anything
            RaycastHit hit;
            // Cast origin sits StepHeight + 2 * Radius above the bottom sphere centre (1.1 with
            // the defaults) and reaches StepHeight + 6 * Radius (3.1). The radius is widened by
            // StepRadiusIncrease so step edges near the body are found.
            if (Physics.SphereCast(playerPos, Radius + StepRadiusIncrease, Vector3.down, out hit, StepHeight + Radius * 6, mask))
            {
                // if we really are not on the step, try to cast again with a slightly smaller radius
                if (hit.point.y > feetY + StepHeight && !Physics.SphereCast(playerPos, Radius - StepRadiusIncrease, Vector3.down, out hit, StepHeight + Radius * 4, mask))
                {
                    return false;
                }

                // if the y is close to the surface normal (so not a cylinder or wall with some weird raise)
                // and we're hitting the track, always pull down to the track
                if (hit.normal.y > 0.99f)
                {
                    if (hit.point.y >= currentPosition.y + _point2.y - Radius - GroundCastOffset)
                    {
                        groundPlane = hit.normal;
                        hitPoint = hit.point.y;
                        return true;
                    }
                }

                // Since what we've hit is not the track, check to see if we have a
                // flat neighbor thats at a similar y level to the track.
                // This helps when walking from sloped track to concrete ground, causing stairstepping of the collision capsule
                var neighbor = hit.point - playerPos;
                var neighborFlat = new Vector3(neighbor.x, 0, neighbor.z);
                neighborFlat.Normalize();
                RaycastHit neighborHit;
                // Casts against the hit collider only, from 1 unit above a point 0.1 further out
                // horizontally, with a length of 1.5.
                if (hit.collider.Raycast(new Ray(hit.point + neighborFlat * 0.1f + Vector3.up, Vector3.down), out neighborHit, 1.5f))
                {
                    // 0.7 is a slope limit of about 45.6°.
                    if (neighborHit.normal.y > 0.7f)
                    {
                        if (neighborHit.point.y >= feetY - PullDownOffset)
                        {
                            // if the angles are close, use the interpolated hit distance (glitchy otherwise)
                            if (Math.Abs(hit.normal.y - neighborHit.normal.y) < .05f)
                            {
                                // Height of the bottom of the swept sphere. Example: playerPos.y
                                // 1.1, hit.distance 0.4 and a cast radius of 0.7 give 0.0.
                                var pntY = playerPos.y - hit.distance - (Radius + StepRadiusIncrease);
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
                    if (hit.point.y >= currentPosition.y + _point2.y - Radius - GroundCastOffset)
                    {
                        groundPlane = hit.normal;
                        hitPoint = hit.point.y;
                        return true;
                    }
                }
            }
        }

        // Nothing found (the ground is not directly below us but no explosions have happened) and then return the fact that we
        // have not hit anything. It is up to the user to handle this
        return false;
    }

    private bool FixCapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 directionUnitVector, out RaycastHit castHit, float distance, int mask)
    {
        // if we are hitting something behind using the _overshootAmount, a negative distance will be returned as casting off of planes while touching them
        // is inherently glitchy
        var frontVector = -directionUnitVector * OvershootAmount;
        // The sphere cast runs only when the capsule cast misses, and its result replaces castHit.
        if (Physics.CapsuleCast(point1 + frontVector, point2 + frontVector, radius, directionUnitVector, out castHit, distance + OvershootAmount, mask) ||
            Physics.SphereCast(point2 + frontVector, radius, directionUnitVector, out castHit, distance + OvershootAmount, mask))
        {
            // Removes the pull-back from the distance. The clamp limits a hit behind the start to
            // at most one diameter of backward movement.
            castHit.distance = Mathf.Max(castHit.distance - OvershootAmount, -radius * 2);
            return true;
        }

        // No details, no hit
        return false;
    }

    private void SetPosition(Vector3 newPosition)
    {
        _transform.position = newPosition;
    }
}
