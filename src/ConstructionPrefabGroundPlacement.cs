using UnityEngine;

public class ConstructionPrefabGroundPlacement : ConstructionPrefab
{
    public Vector3 ExpectedNormal;
    public float MaxAngleVariance;

    public override void UpdateGhostData(Vector3 eyePosition, Vector3 direction, int rotationIndex)
    {
        this._currentLocalAttachmentIndex = rotationIndex;
        Quaternion quaternion1 = Quaternion.LookRotation(direction);
        Quaternion quaternion2 = Quaternion.AngleAxis(quaternion1.eulerAngles.y, Vector3.up);
        Quaternion quaternion3 = Quaternion.LookRotation(ConstructionManager.QuantizeRotation(quaternion2) * Vector3.back);
        RaycastHit? nullable1 = new RaycastHit?();
        RaycastHit[] raycastHitArray = Physics.RaycastAll(eyePosition, direction, 4f, -200705);
        double num = double.MaxValue;
        for (int index = 0; index < raycastHitArray.Length; ++index)
        {
            if (!raycastHitArray[index].collider.isTrigger && (double) raycastHitArray[index].distance < num)
            {
                nullable1 = new RaycastHit?(raycastHitArray[index]);
                num = (double) raycastHitArray[index].distance;
            }
        }
        if (!nullable1.HasValue)
        {
            this._targetAttachmentPoint = new AttachmentPoint();
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
        }
        else if ((double) Vector3.Angle(nullable1.Value.normal, this.ExpectedNormal) < (double) this.MaxAngleVariance)
        {
            this._targetAttachmentPoint.Position = ConstructionManager.QuantizePosition(nullable1.Value.point);
            this._targetAttachmentPoint.Rotation = quaternion3;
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
        if (cell != this._lastCell || rotationKey != this._lastRotationKey)
        {
            this._validPosition = this.ValidatePosition(position, rotation);
            this._collisionClear = 0;
            this._lastCell = cell;
            this._lastRotationKey = rotationKey;
            this._frameCollide = true;
            this.RPC("UpdatePosition", uLink.RPCMode.Server, cell, rotationKey, 0);
        }
        else if (this._lastCollisionClear != this.IsCollisionClear())
            this._validPosition = this.ValidatePosition(position, rotation);
        bool flag = this._validPosition && this.IsCollisionClear();
        this.GhostVersion.SetActive(flag);
        this.GhostInvalidVersion.SetActive(!flag);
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
