/*
 * Places a construction ghost at the nearest non-trigger surface along the player's view ray,
 * refreshing at most once per UpdateDelay seconds. Each refresh moves the ghost, validates it and
 * reports the pose to the server through UpdatePositionAbsolute. That RPC repeats the move with
 * springing off and marks the position invalid until it is checked again. Between refreshes the
 * ghost is revalidated only when the collision-clear state changes. IsValidPosition adds the rule
 * that a short downward ray must land on collider layer 21.
 */
using UnityEngine;

public class ConstructionPrefabPlantPlacement : ConstructionPrefab
{
    private float NextUpdateTime;

    public float UpdateDelay = 0.1f;

    public Vector3 GroundRaycastPosition = Vector3.up * 0.5f;

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, int rotationIndex)
    {
        float time = Time.time;
        // Raycasting and the server RPC run only once NextUpdateTime has passed; on other frames
        // the cached _targetAttachmentPoint is reused.
        if (NextUpdateTime < time)
        {
            _currentLocalAttachmentIndex = rotationIndex;
            // The ray reaches 4 units, and RaycastAll returns hits in no set order, so the loop
            // below picks the nearest non-trigger hit itself.
            RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f, 6356992);
            RaycastHit? closestHit = null;
            double closestDistance = double.MaxValue;
            for (int i = 0; i < hits.Length; i++)
            {
                if (!hits[i].collider.isTrigger)
                {
                    if (hits[i].distance < closestDistance)
                    {
                        closestHit = hits[i];
                        closestDistance = hits[i].distance;
                    }
                }
            }
            if (!closestHit.HasValue)
            {
                // With no usable hit, the target is replaced by a fresh point whose position is
                // the default zero vector.
                _targetAttachmentPoint = new AttachmentPoint
                {
                    Rotation = Quaternion.identity
                };
            }
            else
            {
                _targetAttachmentPoint.Position = closestHit.Value.point;
                _targetAttachmentPoint.Rotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
            }
            // A squared distance under 0.2 means within about 0.45 units of the last placement;
            // while _visibleTimeout is still ahead, the target is parked at the origin.
            if ((_targetAttachmentPoint.Position - _lastPlacementPosition).sqrMagnitude < 0.2f && _visibleTimeout > Time.time)
            {
                _targetAttachmentPoint.Rotation = Quaternion.identity;
                _targetAttachmentPoint.Position = Vector3.zero;
            }
            Vector3 position = _targetAttachmentPoint.Position;
            Quaternion rotation = _targetAttachmentPoint.Rotation;
            MoveToAttachmentPoint(position, rotation, UseSpring);
            _validPosition = ValidatePosition(position, rotation);
            _frameCollide = true;
            // The server receives the target pose, not the spring-smoothed transform.
            this.RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, _targetAttachmentPoint.Position, _targetAttachmentPoint.Rotation, _currentLocalAttachmentIndex);
            NextUpdateTime = time + UpdateDelay;
        }
        else if (_lastCollisionClear != IsCollisionClear())
        {
            // Between refreshes, validity is recomputed only when the collision-clear result
            // differs from the previous frame.
            _validPosition = ValidatePosition(_targetAttachmentPoint.Position, _targetAttachmentPoint.Rotation);
        }
        bool isPlaceable = _validPosition && IsCollisionClear();
        GhostVersion.SetActive(isPlaceable);
        GhostInvalidVersion.SetActive(!isPlaceable);
        // Stored after the checks above so the next frame can detect a change.
        _lastCollisionClear = IsCollisionClear();
        int ownershipCell = ConstructionManager.GetOwnershipCell(eyePosition);
        if (VisualizeOwnershipCell)
        {
            Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
        }
    }

    [uLink.RPC]
    public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation, int currentIndex)
    {
        // Rejects any index outside LocalAttachmentPoints, including when the array is null.
        if (currentIndex < 0 || LocalAttachmentPoints == null || currentIndex >= LocalAttachmentPoints.Length)
            return;
        _currentLocalAttachmentIndex = currentIndex;
        _targetAttachmentPoint.Position = position;
        _targetAttachmentPoint.Rotation = rotation;
        _targetAttachmentPoint.Type = AttachmentPointType;
        MoveToAttachmentPoint(position, rotation, false);
        // Validity and the collision counter are reset, so the moved ghost must be checked again
        // before it counts as placeable.
        _validPosition = false;
        _collisionClear = 0;
        _frameCollide = true;
        GhostVersion.SetActive(true);
    }

    public override bool IsValidPosition()
    {
        // Starts at GroundRaycastPosition relative to the object and casts 1 unit down; with the
        // default 0.5 up, ground must lie within 0.5 below the origin.
        if (!Physics.Raycast(_transform.position + GroundRaycastPosition, Vector3.down, out var hitInfo, 1f, 6356992))
        {
            return false;
        }
        return base.IsValidPosition() && hitInfo.collider.gameObject.layer == 21;
    }

    protected override bool NeedsAttachmentScan()
    {
        return false;
    }
}
