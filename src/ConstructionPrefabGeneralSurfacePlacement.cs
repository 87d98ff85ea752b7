/*
 * Lets a prefab stick to any surface hit by a throttled raycast instead of using attachment
 * points. It sends the exact surface pose to the server's UpdatePositionAbsolute rather than a
 * quantized cell and key, and it needs no attachment scan.
 */
using UnityEngine;

public class ConstructionPrefabGeneralSurfacePlacement : ConstructionPrefab
{
    /// <summary>
    /// Earliest time of the next raycast; it is reset to 0 on net instantiation, so the first call
    /// updates immediately.
    /// </summary>
    private float NextUpdateTime;
    public float UpdateDelay = 0.1f;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        this.NextUpdateTime = 0.0f;
    }

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, int rotationIndex)
    {
        // The raycast, validation and RPC run at most once per UpdateDelay; between updates only
        // the collision state can change the ghost.
        if (this.NextUpdateTime < Time.time)
        {
            this._currentLocalAttachmentIndex = rotationIndex;
            RaycastHit? closestHit = new RaycastHit?();
            // Reach is fixed at 4 units, and the nearest non-trigger hit wins.
            RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f, 6356992);
            double closestDistance = double.MaxValue;
            for (int index = 0; index < hits.Length; ++index)
            {
                if (!hits[index].collider.isTrigger && hits[index].distance < closestDistance)
                {
                    closestHit = new RaycastHit?(hits[index]);
                    closestDistance = hits[index].distance;
                }
            }
            // With no surface hit, the target becomes the "no target" state at the origin.
            if (!closestHit.HasValue)
            {
                this._targetAttachmentPoint = new AttachmentPoint()
                {
                    Rotation = Quaternion.identity
                };
            }
            else
            {
                this._targetAttachmentPoint.Position = closestHit.Value.point;
                Vector3 normal = closestHit.Value.normal;
                Vector3 up = Vector3.up;
                // On near-horizontal surfaces (normal y magnitude above 0.8), the up hint is the
                // reversed view direction, unless the view points almost straight down (dot below
                // -0.9), where world forward is used instead. This keeps LookRotation from
                // receiving an up vector parallel to the normal.
                if (Mathf.Abs(normal.y) > 0.8f)
                    up = Vector3.Dot(direction.normalized, Vector3.up) >= -0.9f ? -direction : Vector3.forward;
                this._targetAttachmentPoint.Rotation = Quaternion.LookRotation(closestHit.Value.normal, up);
            }
            // Same 5 s, about 0.45 unit suppression after a deploy as in the base class.
            if ((this._targetAttachmentPoint.Position - this._lastPlacementPosition).sqrMagnitude < 0.2f && this._visibleTimeout > Time.time)
            {
                this._targetAttachmentPoint.Rotation = Quaternion.identity;
                this._targetAttachmentPoint.Position = Vector3.zero;
            }
            Vector3 position = this._targetAttachmentPoint.Position;
            Quaternion rotation = this._targetAttachmentPoint.Rotation;
            this.MoveToAttachmentPoint(position, rotation, this.UseSpring);
            // Validates on every throttled update. Unlike the base class, the collision count is
            // not restarted here; only the next fixed step is marked as colliding.
            this._validPosition = this.ValidatePosition(position, rotation);
            this._frameCollide = true;
            // The unquantized pose goes to the server on every throttled update, whether or not it
            // changed.
            this.RPC("UpdatePositionAbsolute", uLink.RPCMode.Server, this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation, this._currentLocalAttachmentIndex);
            this.NextUpdateTime = Time.time + this.UpdateDelay;
        }
        else if (this._lastCollisionClear != this.IsCollisionClear())
            this._validPosition = this.ValidatePosition(this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation);
        bool isPlaceable = this._validPosition && this.IsCollisionClear();
        this.GhostVersion.SetActive(isPlaceable);
        this.GhostInvalidVersion.SetActive(!isPlaceable);
        this._lastCollisionClear = this.IsCollisionClear();
        int ownershipCell = ConstructionManager.GetOwnershipCell(eyePosition);
        if (!this.VisualizeOwnershipCell)
            return;
        Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
    }

    [uLink.RPC]
    public void UpdatePositionAbsolute(Vector3 position, Quaternion rotation, int currentIndex)
    {
        // Server side: a bad index is ignored. The pose is then applied directly, and validity and
        // the collision count are cleared as in UpdatePosition.
        if (currentIndex < 0 || this.LocalAttachmentPoints == null || currentIndex >= this.LocalAttachmentPoints.Length)
            return;
        this._currentLocalAttachmentIndex = currentIndex;
        this._targetAttachmentPoint.Position = position;
        this._targetAttachmentPoint.Rotation = rotation;
        this._targetAttachmentPoint.Type = this.AttachmentPointType;
        this.MoveToAttachmentPoint(position, rotation, false);
        this._validPosition = false;
        this._collisionClear = 0;
        this._frameCollide = true;
        this.GhostVersion.SetActive(true);
    }

    protected override bool NeedsAttachmentScan()
    {
        // Surface placement uses raycasts only, so the proximity lookup is never activated.
        return false;
    }
}
