/*
 * Places a prefab on terrain: it aims a raycast, accepts the hit only if the surface normal is
 * close enough to ExpectedNormal, and snaps the result to quantized position and yaw. Changes are
 * sent to the server through the base UpdatePosition RPC as a cell and rotation key, and no
 * attachment scan is needed.
 */
using UnityEngine;

public class ConstructionPrefabGroundPlacement : ConstructionPrefab
{
    public Vector3 ExpectedNormal;
    public float MaxAngleVariance;

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, int rotationIndex)
    {
        this._currentLocalAttachmentIndex = rotationIndex;
        // Uses only the camera's yaw, quantized, and turns the result to look back toward the
        // viewer.
        Quaternion lookRotation = Quaternion.LookRotation(direction);
        Quaternion yawRotation = Quaternion.AngleAxis(lookRotation.eulerAngles.y, Vector3.up);
        Quaternion placementRotation = Quaternion.LookRotation(ConstructionManager.QuantizeRotation(yawRotation) * Vector3.back);
        RaycastHit? closestHit = new RaycastHit?();
        // Nearest non-trigger hit within 4 units along the view ray, using this class's fixed
        // layer mask.
        RaycastHit[] hits = Physics.RaycastAll(eyePosition, direction, 4f, -200705);
        double closestDistance = double.MaxValue;
        for (int index = 0; index < hits.Length; ++index)
        {
            if (!hits[index].collider.isTrigger && hits[index].distance < closestDistance)
            {
                closestHit = new RaycastHit?(hits[index]);
                closestDistance = hits[index].distance;
            }
        }
        if (!closestHit.HasValue)
        {
            this._targetAttachmentPoint = new AttachmentPoint();
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
        }
        else if (Vector3.Angle(closestHit.Value.normal, this.ExpectedNormal) < this.MaxAngleVariance)
        {
            // Accepted only when the angle between the hit normal and ExpectedNormal is below
            // MaxAngleVariance degrees; steeper surfaces fall to the "no target" state.
            this._targetAttachmentPoint.Position = ConstructionManager.QuantizePosition(closestHit.Value.point);
            this._targetAttachmentPoint.Rotation = placementRotation;
        }
        else
        {
            this._targetAttachmentPoint = new AttachmentPoint();
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
        }
        if ((this._targetAttachmentPoint.Position - this._lastPlacementPosition).sqrMagnitude < 0.2f && this._visibleTimeout > Time.time)
        {
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
            this._targetAttachmentPoint.Position = Vector3.zero;
        }
        Vector3 position = this._targetAttachmentPoint.Position;
        Quaternion rotation = this._targetAttachmentPoint.Rotation;
        this.MoveToAttachmentPoint(position, rotation, this.UseSpring);
        long cell = ConstructionManager.GetCell(position);
        sbyte rotationKey = ConstructionManager.GetRotationKey(rotation);
        // Only a cell or rotation-key change triggers an update here; a change of the attachment
        // index alone does not.
        if (cell != this._lastCell || rotationKey != this._lastRotationKey)
        {
            this._validPosition = this.ValidatePosition(position, rotation);
            this._collisionClear = 0;
            this._lastCell = cell;
            this._lastRotationKey = rotationKey;
            this._frameCollide = true;
            // Always sends index 0, so the server aligns local attachment point 0, whatever
            // rotationIndex was chosen locally.
            this.RPC("UpdatePosition", uLink.RPCMode.Server, cell, rotationKey, 0);
        }
        else if (this._lastCollisionClear != this.IsCollisionClear())
            this._validPosition = this.ValidatePosition(position, rotation);
        bool isPlaceable = this._validPosition && this.IsCollisionClear();
        this.GhostVersion.SetActive(isPlaceable);
        this.GhostInvalidVersion.SetActive(!isPlaceable);
        this._lastCollisionClear = this.IsCollisionClear();
        int ownershipCell = ConstructionManager.GetOwnershipCell(eyePosition);
        if (!this.VisualizeOwnershipCell)
            return;
        Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
    }

    protected override bool NeedsAttachmentScan()
    {
        return false;
    }
}
