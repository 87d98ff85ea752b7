using UnityEngine;

/// <summary>
/// No wall collision here. The body moves by velocity, then its y is set to the average height of
/// downward ray hits.
/// </summary>
public class CharacterControllerSuperFast : NetworkEntityComponentBase, ICharacterControllerGrounded
{
    // Hack
    private Transform _transform;

    public Vector3[] RaycastPositions;
    public float StepHeight = 0.1f;
    public Vector3 Center = new Vector3(0.0f, 0.93f, 0.0f);                             // local space offset relative to transform
    public float Height = 1.7f;															// Height of the body
    public float PullDownOffset = .2f;					                                // The raycast offset from the player's feet while trying to pull the player down. This will change depending on the type of enviroment you expect
    public int MinHitCount = 1;
    public LayerMask CastMask;
    
	private void Start()
	{
		_transform = transform;
	}

    private void OnDrawGizmosSelected()
    {
        var heightV = new Vector3(0, this.Height, 0);
        for (var i = 0; i < this.RaycastPositions.Length; i++)
        {
            var pos = base.transform.rotation * this.RaycastPositions[i] * base.transform.localScale.x;
            Gizmos.DrawLine(base.transform.position + heightV + pos, base.transform.position + heightV + pos + Vector3.down * (this.Height * 1.5f));
        }
    }

    protected override void NetworkStart()
	{
		base.NetworkStart();
        _transform = transform;
	}

	public Vector3 Move(Vector3 velocity, float deltaTime, out bool IsGrounded, out Vector3 groundPlane)
    {
		var writtenPosition = _transform.position;

        // Down cast for ground. If we find it, then we will move the player right to where he should be
	    var playerPosition = writtenPosition + velocity * deltaTime;
        float hitPoint;
		IsGrounded = GroundCast(playerPosition, out groundPlane, out hitPoint, (int)CastMask);

	    var yDif = hitPoint;
        if (IsGrounded)
        {
            // Puts the transform origin on the averaged ground height.
            playerPosition = new Vector3(playerPosition.x, yDif, playerPosition.z);
        }

		// If we are moving downards, then project the velocity
        if (IsGrounded && velocity.y < 0 && yDif > writtenPosition.y + velocity.y * deltaTime)
		{
            velocity = Mathfx.QuakeClip(velocity, groundPlane, 1f);
		}

        SetPosition(playerPosition);
		return velocity;
    }

    public EMaterialType GetGroundedMaterial()
    {
        return EMaterialType.Dirt;
    }

    public Vector3 GetGroundVelocity()
    {
        return Vector3.zero;
    }

    public void SetHeight(float p)
    {
        
    }

	// do ray casts down from different directions to see if we've hit anything
	private bool GroundCast(Vector3 currentPosition, out Vector3 groundPlane, out float hitPoint, int mask)
	{
        RaycastHit hit;
        
        var best = float.MaxValue;
        var worst = float.MinValue;
        var sum = 0f;
        var groundNormal = Vector3.zero;
        var hits = 0;

        var rotation = _transform.rotation;
        var heightV = new Vector3(0, this.Height, 0);

        for (var i = 0; i < this.RaycastPositions.Length; i++)
        {
            // Offsets turn with the facing and scale by localScale.x only. Rays start Height up
            // and run 1.5 * Height, so ground up to 0.5 * Height below is found: 0.85 for Height
            // 1.7.
            var pos = currentPosition + heightV + rotation * this.RaycastPositions[i] * base.transform.localScale.x;
            
            if (Physics.Raycast(pos, Vector3.down, out hit, this.Height * 1.5f, mask))
            {
                best = Mathf.Min(best, hit.point.y);
                worst = Mathf.Max(worst, hit.point.y);
                sum += hit.point.y;
                groundNormal += hit.normal;
                hits++;
            }
        }

        // Fewer than MinHitCount hits count as airborne. With an empty RaycastPositions and
        // MinHitCount 0 this still returns true, with NaN results.
        if (hits >= MinHitCount)
        {
            // This normal is an average and is not renormalised. Differing hit normals give a
            // length below 1.
            groundPlane = groundNormal / hits;
            hitPoint = sum / hits;
            return true;
        }

		// If we hit nothing, the ground plane is up
        hitPoint = 0;
        groundPlane = Vector3.up;
        return false;
    }

    private void SetPosition(Vector3 newPosition)
    {
        _transform.position = newPosition;
    }
}
