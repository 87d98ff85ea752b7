/*
 * Drives a placeable construction ghost: the owning client aims it each frame with
 * UpdateGhostData, and the server mirrors the pose through RPCs and performs the actual placement
 * in Deploy. UpdateGhostData finds a target point and aligns one of the prefab's local attachment
 * points to it. It then quantizes the pose into a cell and a rotation key and sends these to the
 * server's UpdatePosition only when they change. The server relays the pose to other peers through
 * UpdateProxy. Validity combines ValidatePosition, which subclasses override, with a trigger-based
 * collision counter fed by OnTriggerEnter, OnTriggerStay and FixedUpdate. Deploy re-checks
 * validity, build authority and resources, spawns the structure, and sends the buffered HideOwner
 * RPC so the ghost stays off the spot it just filled.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

public class ConstructionPrefab : RefTrackedBehavior<ConstructionPrefab>
{
    /// <summary>
    /// Smoothed ghost position on non-server peers when UseSpring is set; MoveToAttachmentPoint and
    /// UpdateProxy set its target, and Update steps it and writes it to the transform.
    /// </summary>
    private SpringVector3 PositionSpring;
    protected Transform _transform;
    public int CurrentlySelectedAttachmentIndex;
    public GameObject GhostVersion;
    public GameObject GhostInvalidVersion;
    public AttachmentPoint Attachment;
    public AttachmentPoint[] LocalAttachmentPoints;
    protected bool _validPosition;
    public Vector3 TargetPosition;
    /// <summary>
    /// Last quantized cell and rotation key sent to the server; a change in either forces
    /// revalidation and a new UpdatePosition RPC.
    /// </summary>
    protected long _lastCell;
    protected sbyte _lastRotationKey;
    protected bool _lastCollisionClear;
    public string[] PassiveAttachmentPrefabs;
    public string[] ActiveAttachmentPrefabs;
    public bool IsSeedItem;
    /// <summary>
    /// Set by trigger callbacks, and forced on after every move, so that the next fixed step does
    /// not count as collision-free.
    /// </summary>
    protected bool _frameCollide;
    /// <summary>
    /// Number of fixed steps without trigger contact since it was last reset to 0; contacts pause
    /// the count but do not lower it.
    /// </summary>
    protected int _collisionClear;
    protected int _currentLocalAttachmentIndex;
    public Transform OwnerPlayer;
    /// <summary>
    /// World point the ghost is aligned to; a zero position with identity rotation is the "no
    /// target" state, which IsValidPosition rejects.
    /// </summary>
    protected AttachmentPoint _targetAttachmentPoint;
    protected int _lastOwnerCell;
    public bool UseSpring;
    /// <summary>
    /// Removal point of the first attachment prefab, in that prefab's local space; it stays null
    /// when neither kind of first prefab is found.
    /// </summary>
    private AttachmentPoint? _firstRemovalPoint;
    private ConstructionAttachment _firstAttachmentPassive;
    private float _focusedAttachmentPointTime;
    /// <summary>
    /// Time until which the ghost stays hidden near _lastPlacementPosition after a deploy
    /// (HideOwner sets it to now + 5 s).
    /// </summary>
    protected float _visibleTimeout;
    protected Vector3 _lastPlacementPosition;
    private DynamicStructureManager _firstAttachmentDynamic;
    public float HoldDistance = 4f;
    public string DisplayName = "Blank";
    public string IconName = "Unknown";
    public bool RequiresAuthority = true;
    public EItemCode ResourceCostItem = EItemCode.WoodPlank;
    public int ResourceCostCount = 5;
    public bool UseResourceCost = true;
    public LayerMask PenetrationMask = new LayerMask {value = 2097152};
    public LayerMask CollideMask = new LayerMask {value = 32768};
    public bool VisualizeOwnershipCell = true;

    /// <summary>
    /// Type of the currently selected local attachment point; it throws if
    /// _currentLocalAttachmentIndex is outside LocalAttachmentPoints.
    /// </summary>
    public EStructureAttachmentPointType AttachmentPointType
    {
        get
        {
            return this.LocalAttachmentPoints[this._currentLocalAttachmentIndex].Type;
        }
    }

    public void Awake()
    {
        this._transform = this.transform;
        this.PositionSpring = new SpringVector3(Vector3.zero)
        {
            Mass = 1f,
            Damping = 50f,
            Stiffness = 1000f
        };
        this._firstAttachmentPassive = null;
        // Only the first prefab is inspected, and an active (dynamic) prefab takes precedence over
        // a passive one.
        if (this.ActiveAttachmentPrefabs.Length > 0)
            this._firstAttachmentDynamic = Singleton<RuntimeAssetManager>.Instance.LoadPrefab(this.ActiveAttachmentPrefabs[0]).GetComponent<DynamicStructureManager>();
        else if (this.PassiveAttachmentPrefabs.Length > 0)
            this._firstAttachmentPassive = Singleton<RuntimeAssetManager>.Instance.LoadPrefab(this.PassiveAttachmentPrefabs[0]).GetComponent<ConstructionAttachment>();
        if (this._firstAttachmentPassive != null)
        {
            // No break here, so if a passive prefab has several RemovalPoint entries, the last one
            // wins.
            for (int index = 0; index < this._firstAttachmentPassive.AttachmentPoints.Length; ++index)
            {
                if (this._firstAttachmentPassive.AttachmentPoints[index].Type == EStructureAttachmentPointType.RemovalPoint)
                    this._firstRemovalPoint = new AttachmentPoint?(this._firstAttachmentPassive.AttachmentPoints[index]);
            }
        }
        else
        {
            // With neither a passive nor a dynamic first prefab, _firstRemovalPoint stays null,
            // and HasDuplicateRemovalPoint then always returns false.
            if (this._firstAttachmentDynamic == null)
                return;
            this._firstRemovalPoint = new AttachmentPoint?(this._firstAttachmentDynamic.RemovalAttachmentPoint);
        }
    }

    protected override void NetworkStart()
    {
        // Returns every piece of ghost state to its starting value and starts with the invalid
        // ghost showing, before any pose has been received.
        this.PositionSpring.CurrentValue = Vector3.zero;
        this.PositionSpring.TargetValue = Vector3.zero;
        this.GhostVersion.SetActive(false);
        this.GhostInvalidVersion.SetActive(true);
        this.CurrentlySelectedAttachmentIndex = 0;
        this._validPosition = false;
        this.TargetPosition = Vector3.zero;
        this._lastCell = 0L;
        this._lastRotationKey = 0;
        this._lastCollisionClear = false;
        this._frameCollide = false;
        this._collisionClear = 0;
        this._currentLocalAttachmentIndex = 0;
        this.OwnerPlayer = null;
        this._targetAttachmentPoint = new AttachmentPoint();
        this._lastOwnerCell = 0;
        this._focusedAttachmentPointTime = 0.0f;
        this._visibleTimeout = 0.0f;
        this._lastPlacementPosition = Vector3.zero;
        // The owner is resolved from the network view's owner; on the server, a ghost whose owner
        // has no player entity is net-destroyed 0.1 s later through LateDestroy.
        GameObject playerEntity = GameManager.GetPlayerEntity(this.networkView.owner);
        if (playerEntity != null)
            this.OwnerPlayer = playerEntity.transform;
        else if (uLink.Network.isServer)
        {
            this.Invoke("LateDestroy", 0.1f);
            return;
        }
        // Only the owning peer, and only for types that need an attachment scan, activates the
        // proximity lookup for this attachment point type.
        if (!this.networkView.isOwner || !this.NeedsAttachmentScan())
            return;
        Singleton<AttachmentProximityManager>.Instance.ActivateType(this.AttachmentPointType);
    }

    private void LateDestroy()
    {
        Singleton<NetworkManager>.Instance.NetDestroy(this.networkView);
    }

    /// <summary>
    /// Predicts where the first attachment would land at the current target and reports whether its
    /// removal point falls in a cell that already holds a registered removal point. The target
    /// transform is combined with the attachment's local anchor: a dynamic prefab's single anchor,
    /// or the passive prefab's anchor at the current index.
    /// </summary>
    protected bool HasDuplicateRemovalPoint()
    {
        if (this._firstAttachmentPassive != null || this._firstAttachmentDynamic != null)
        {
            if (this._firstRemovalPoint.HasValue)
            {
                Vector3 attachedPosition;
                Quaternion attachedRotation;
                if (this._firstAttachmentDynamic != null)
                    ConstructionManager.GetAttachedTransform(this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation, this._firstAttachmentDynamic.LocalAttachmentPoint.Position, this._firstAttachmentDynamic.LocalAttachmentPoint.Rotation, out attachedPosition, out attachedRotation);
                else
                    ConstructionManager.GetAttachedTransform(this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation, this._firstAttachmentPassive.LocalAttachmentPoints[this._currentLocalAttachmentIndex].Position, this._firstAttachmentPassive.LocalAttachmentPoints[this._currentLocalAttachmentIndex].Rotation, out attachedPosition, out attachedRotation);
                // Moves the removal point from prefab space into world space using the attached
                // pose just computed.
                Vector3 destPos = attachedRotation * this._firstRemovalPoint.Value.Position + attachedPosition;
                if (Singleton<ConstructionManager>.Instance.AttachmentPoints[EStructureAttachmentPointType.RemovalPoint].ContainsKey(ConstructionManager.GetCell(destPos)))
                    return true;
            }
        }
        return false;
    }

    protected virtual bool NeedsAttachmentScan()
    {
        return true;
    }

    public void FixedUpdate()
    {
        // Adds one only on fixed steps that saw no contact, then clears the flag for the next
        // step.
        if (!this._frameCollide)
            ++this._collisionClear;
        this._frameCollide = false;
    }

    protected bool IsCollisionClear()
    {
        // Needs at least two contact-free fixed steps since the last reset. For example, after a
        // move sets _frameCollide, the first fixed step is skipped, so at least three fixed steps
        // pass before the ghost can turn valid.
        return this._collisionClear >= 2;
    }

    public void Update()
    {
        // The server never animates the ghost, and without UseSpring the position is set directly
        // elsewhere.
        if (uLink.Network.isServer || !this.UseSpring)
            return;
        // If the spring lags more than 10 units behind its target (squared distance 100), it snaps
        // there with zero velocity instead of sweeping across the world.
        if ((this.PositionSpring.CurrentValue - this.PositionSpring.TargetValue).sqrMagnitude > 100f)
        {
            this.PositionSpring.CurrentValue = this.PositionSpring.TargetValue;
            this.PositionSpring.Velocity = Vector3.zero;
        }
        this.PositionSpring.Update(Time.deltaTime);
        this._transform.position = this.PositionSpring.CurrentValue;
    }

    public virtual void OnTriggerEnter(Collider other)
    {
        // Layers in PenetrationMask never block. A trigger collider blocks only if its layer is in
        // CollideMask, while any non-trigger collider blocks.
        LayerMask penetrationMask = this.PenetrationMask;
        int mask1 = 1 << other.gameObject.layer;
        if ((penetrationMask.value & mask1) == mask1)
            return;
        LayerMask collideMask = this.CollideMask;
        int mask2 = 1 << other.gameObject.layer;
        if ((collideMask.value & mask2) != mask2 && other.GetComponent<Collider>().isTrigger)
            return;
        this._frameCollide = true;
    }

    /// <summary>
    /// Same filter as OnTriggerEnter, so that contact lasting across frames keeps blocking
    /// placement.
    /// </summary>
    public virtual void OnTriggerStay(Collider other)
    {
        LayerMask penetrationMask = this.PenetrationMask;
        int mask1 = 1 << other.gameObject.layer;
        if ((penetrationMask.value & mask1) == mask1)
            return;
        LayerMask collideMask = this.CollideMask;
        int mask2 = 1 << other.gameObject.layer;
        if ((collideMask.value & mask2) != mask2 && other.GetComponent<Collider>().isTrigger)
            return;
        this._frameCollide = true;
    }

    public void MoveToAttachmentPoint(Vector3 position, Quaternion rotation, bool useSpring)
    {
        Vector3 attachedPosition;
        Quaternion attachedRotation;
        // GetAttachedTransform places the prefab so that its selected local attachment point
        // coincides with the given world point. Rotation is always applied at once, while position
        // goes either through the spring or directly.
        ConstructionManager.GetAttachedTransform(position, rotation, this.LocalAttachmentPoints[this._currentLocalAttachmentIndex].Position, this.LocalAttachmentPoints[this._currentLocalAttachmentIndex].Rotation, out attachedPosition, out attachedRotation);
        this._transform.rotation = attachedRotation;
        if (useSpring)
            this.PositionSpring.TargetValue = attachedPosition;
        else
            this._transform.position = attachedPosition;
    }

    /// <summary>
    /// Runs on the owning client. The target comes from an attachment-point raycast, or, for a seed
    /// item, from a free spot HoldDistance ahead. Changes are sent to the server only as a
    /// quantized cell and rotation key.
    /// </summary>
    public virtual void UpdateGhostData(Vector3 eyePosition, Vector3 direction, int attachmentIndex)
    {
        bool attachmentIndexChanged = false;
        if (this._currentLocalAttachmentIndex != attachmentIndex)
        {
            this._currentLocalAttachmentIndex = attachmentIndex;
            attachmentIndexChanged = true;
        }
        AttachmentPoint location;
        IStructureManager hitManager;
        // A hit also records the time, which starts the 1 s grace period used below.
        if (Singleton<AttachmentProximityManager>.Instance.RaycastAttachmentPoints(eyePosition, direction, this.AttachmentPointType, out location, out hitManager))
        {
            this._targetAttachmentPoint = location;
            this._focusedAttachmentPointTime = Time.time;
        }
        else if (this.IsSeedItem)
        {
            // A seed item with no attachment point in view uses the camera's yaw only: it is
            // quantized, and the rotation is built to look back toward the viewer, at a quantized
            // position HoldDistance ahead of the eye.
            Quaternion lookRotation = Quaternion.LookRotation(direction);
            Quaternion yawRotation = Quaternion.AngleAxis(lookRotation.eulerAngles.y, Vector3.up);
            Quaternion seedRotation = Quaternion.LookRotation(ConstructionManager.QuantizeRotation(yawRotation) * Vector3.back);
            Vector3 position = ConstructionManager.QuantizeSeedPosition(eyePosition + direction * this.HoldDistance);
            this._targetAttachmentPoint.Position = position;
            this._targetAttachmentPoint.Rotation = seedRotation;
        }
        else if ((double) Time.time - (double) this._focusedAttachmentPointTime > 1.0)
        {
            // The last focused point is kept for up to 1 s after the raycast stops hitting; after
            // that the target falls back to the "no target" state.
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
            this._targetAttachmentPoint.Position = Vector3.zero;
        }
        // Within 5 s of a deploy, a target within about 0.45 units (squared 0.2) of the spot just
        // filled is suppressed, so the ghost cannot immediately show as valid on it again.
        if ((this._targetAttachmentPoint.Position - this._lastPlacementPosition).sqrMagnitude < 0.2f && this._visibleTimeout > Time.time)
        {
            this._targetAttachmentPoint.Rotation = Quaternion.identity;
            this._targetAttachmentPoint.Position = Vector3.zero;
        }
        Vector3 attachmentPosition = this._targetAttachmentPoint.Position;
        Quaternion rotation = this._targetAttachmentPoint.Rotation;
        this.MoveToAttachmentPoint(attachmentPosition, rotation, this.UseSpring);
        long cell = ConstructionManager.GetCell(attachmentPosition);
        sbyte rotationKey = ConstructionManager.GetRotationKey(rotation);
        // A change of cell, rotation key or attachment index counts as a move. It revalidates,
        // restarts the collision count, and notifies the server once rather than every frame.
        if (cell != this._lastCell || rotationKey != this._lastRotationKey || attachmentIndexChanged)
        {
            this._validPosition = this.ValidatePosition(attachmentPosition, rotation);
            this._collisionClear = 0;
            this._lastCell = cell;
            this._lastRotationKey = rotationKey;
            this._frameCollide = true;
            this.RPC("UpdatePosition", uLink.RPCMode.Server, cell, rotationKey, this._currentLocalAttachmentIndex);
        }
        else if (this._lastCollisionClear != this.IsCollisionClear())
            this._validPosition = this.ValidatePosition(attachmentPosition, rotation);
        // Without a move, validation is redone only when the collision state flips, because
        // subclass ValidatePosition checks can be costly (for example, raycasts).
        bool isPlaceable = this._validPosition && this.IsCollisionClear();
        this.GhostVersion.SetActive(isPlaceable);
        this.GhostInvalidVersion.SetActive(!isPlaceable);
        this._lastCollisionClear = this.IsCollisionClear();
        // The ownership cell is computed from the eye, not from the ghost, so the visualized claim
        // is the one the player stands in.
        int ownershipCell = ConstructionManager.GetOwnershipCell(eyePosition);
        if (!this.VisualizeOwnershipCell)
            return;
        Singleton<ConstructionManager>.Instance.VisualizeOwnershipCell(ownershipCell, eyePosition.y);
    }

    [uLink.RPC]
    public void UpdatePosition(long cell, sbyte rotationKey, int currentIndex)
    {
        // Server side: an index from the client outside LocalAttachmentPoints is ignored before
        // any state changes.
        if (currentIndex < 0 || this.LocalAttachmentPoints == null || currentIndex >= this.LocalAttachmentPoints.Length)
            return;
        this._lastCell = cell;
        this._lastRotationKey = rotationKey;
        this._currentLocalAttachmentIndex = currentIndex;
        // The server rebuilds the pose from the quantized cell and key, so it sees the same
        // snapped pose as the client, and snaps there without the spring.
        Vector3 vectorFromCell = ConstructionManager.GetVectorFromCell(cell);
        Quaternion quaternionFromKey = ConstructionManager.GetQuaternionFromKey(rotationKey);
        this._targetAttachmentPoint.Position = vectorFromCell;
        this._targetAttachmentPoint.Rotation = quaternionFromKey;
        this._targetAttachmentPoint.Type = this.AttachmentPointType;
        this.MoveToAttachmentPoint(vectorFromCell, quaternionFromKey, false);
        // Validity and the collision count are cleared, so that Deploy must revalidate and wait
        // for fresh contact-free physics steps at the new pose.
        this._validPosition = false;
        this._collisionClear = 0;
        this._frameCollide = true;
        this.GhostVersion.SetActive(true);
        // Relays the server's resolved transform to every other peer.
        this.RPC("UpdateProxy", uLink.RPCMode.Others, this._transform.position, this._transform.rotation);
    }

    [uLink.RPC]
    public void UpdateProxy(Vector3 position, Quaternion rotation)
    {
        // Non-server peers always show the valid-looking ghost for a relayed pose, because they do
        // not run validation themselves.
        if (uLink.Network.isServer)
            return;
        if (!this.UseSpring)
            this._transform.position = position;
        else
            this.PositionSpring.TargetValue = position;
        this._transform.rotation = rotation;
        this.GhostVersion.SetActive(true);
        this.GhostInvalidVersion.SetActive(false);
    }

    [uLink.RPC]
    public void HideOwner(Vector3 position)
    {
        if (uLink.Network.isServer)
            return;
        // Sent buffered to all peers on deploy: it records the filled spot and a 5 s window for
        // the suppression check in UpdateGhostData, and clears the target.
        this._lastPlacementPosition = position;
        this._visibleTimeout = Time.time + 5f;
        this._targetAttachmentPoint = new AttachmentPoint();
        this._collisionClear = 0;
        this._frameCollide = true;
        this._validPosition = false;
    }

    public virtual bool ValidatePosition(Vector3 position, Quaternion rotation)
    {
        // The base rule only rejects a duplicate removal point; the position and rotation
        // arguments are unused here.
        return !this.HasDuplicateRemovalPoint();
    }

    public virtual bool HasBuildAuthority()
    {
        if (!this.RequiresAuthority)
            return true;
        OwnershipStake stake;
        // Allowed when authority is not required, or when no stake exists in the target's
        // ownership cell; otherwise the owner's identity must be among the stake's authorized
        // players.
        Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionManager.GetOwnershipCell(this._targetAttachmentPoint.Position), out stake);
        return stake == null || stake.AuthorizedPlayers.Contains(Singleton<GameManager>.Instance.GetIdentity(this.networkView.owner));
    }

    protected virtual void PostDeploy(List<GameObject> deployedObjects)
    {
    }

    public virtual bool Deploy()
    {
        // Server side: revalidates at the current transform. IsValidPosition then also needs a
        // clear collision count and a target away from the origin.
        this._validPosition = this.ValidatePosition(this._transform.position, this._transform.rotation);
        if (!this.IsValidPosition())
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Invalid Placement Location", this.networkView.owner);
            return false;
        }
        if (!this.HasBuildAuthority())
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/No Build Permission", this.networkView.owner);
            return false;
        }
        // Resources are checked on the owner player's storage before anything is spawned.
        IStorable ownerStorage = this.OwnerPlayer.gameObject.GetComponentByInterface<IStorable>();
        if (this.UseResourceCost && !ownerStorage.HasItem((int) this.ResourceCostItem, this.ResourceCostCount))
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Insufficient Resources", this.networkView.owner);
            return false;
        }
        List<GameObject> deployedObjects = this.DeployWithStructure();
        this.GhostVersion.SetActive(false);
        // HideOwner is buffered, so peers that join later also apply it.
        this.RPC("HideOwner", uLink.RPCMode.AllBuffered, this._targetAttachmentPoint.Position);
        // FindItem is called with the same code and count that HasItem checked, after the
        // structure has been spawned.
        if (this.UseResourceCost)
            ownerStorage.FindItem((int) this.ResourceCostItem, this.ResourceCostCount);
        // The same reset as in HideOwner, applied on the server, so that a second Deploy cannot
        // pass without a new UpdatePosition.
        this._targetAttachmentPoint = new AttachmentPoint();
        this._collisionClear = 0;
        this._frameCollide = true;
        this._validPosition = false;
        // Subclasses receive only the net-instantiated active objects; passive attachments are not
        // in the list.
        this.PostDeploy(deployedObjects);
        return true;
    }

    private List<GameObject> DeployWithStructure()
    {
        List<GameObject> deployedObjects = new List<GameObject>();
        // Each passive prefab is attached through the structure manager of the target's cell, at
        // the target pose and current local attachment index.
        for (int index = 0; index < this.PassiveAttachmentPrefabs.Length; ++index)
        {
            StructureManager structureCellManager = Singleton<ConstructionManager>.Instance.GetStructureCellManager(this._targetAttachmentPoint.Position);
            structureCellManager.AttachPassiveObject(this.PassiveAttachmentPrefabs[index], this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation, this._currentLocalAttachmentIndex);
        }
        for (int index = 0; index < this.ActiveAttachmentPrefabs.Length; ++index)
        {
            // An active prefab is offset by its own local attachment point, or by none if it lacks
            // a DynamicStructureManager, and then net-instantiated at the resulting pose.
            DynamicStructureManager prefabStructure = ((GameObject) Resources.Load(this.ActiveAttachmentPrefabs[index])).GetComponent<DynamicStructureManager>();
            Vector3 localAttachmentPosition = Vector3.zero;
            Quaternion localAttachmentRotation = Quaternion.identity;
            if (prefabStructure != null)
            {
                localAttachmentPosition = prefabStructure.LocalAttachmentPoint.Position;
                localAttachmentRotation = prefabStructure.LocalAttachmentPoint.Rotation;
            }
            Vector3 attachedPosition;
            Quaternion attachedRotation;
            ConstructionManager.GetAttachedTransform(this._targetAttachmentPoint.Position, this._targetAttachmentPoint.Rotation, localAttachmentPosition, localAttachmentRotation, out attachedPosition, out attachedRotation);
            GameObject deployedObject = Singleton<NetworkManager>.Instance.NetInstantiate(this.ActiveAttachmentPrefabs[index], attachedPosition, attachedRotation, GameManager.GetSceneTime());
            // Objects placed by the server's own player get no owner identity.
            if (this.networkView.owner != uLink.NetworkPlayer.server)
            {
                DynamicStructureManager structureManager = deployedObject.GetComponent<DynamicStructureManager>();
                if (structureManager != null)
                    structureManager.OwnerIdentity = Singleton<GameManager>.Instance.GetIdentity(this.networkView.owner);
            }
            deployedObjects.Add(deployedObject);
        }
        return deployedObjects;
    }

    public void OnDrawGizmosSelected()
    {
        // Editor aid: draws the up axis (cyan) and the forward axis (green) of the attachment
        // point chosen by CurrentlySelectedAttachmentIndex.
        Quaternion pointRotation = this.transform.rotation * this.LocalAttachmentPoints[this.CurrentlySelectedAttachmentIndex].Rotation;
        Vector3 pointPosition = this.transform.position + this.transform.rotation * this.LocalAttachmentPoints[this.CurrentlySelectedAttachmentIndex].Position;
        Gizmos.color = UnityEngine.Color.cyan;
        Gizmos.DrawLine(pointPosition, pointPosition + pointRotation * Vector3.up);
        Gizmos.color = UnityEngine.Color.green;
        Gizmos.DrawLine(pointPosition, pointPosition + pointRotation * Vector3.forward);
    }

    public void QuantizeAnchors()
    {
        // Quantizes only the first local attachment point.
        this.LocalAttachmentPoints[0].Position = ConstructionManager.QuantizePosition(this.LocalAttachmentPoints[0].Position);
    }

    public virtual bool IsValidPosition()
    {
        // A target within 1 unit of the origin counts as unset, because every reset leaves the
        // target at Vector3.zero.
        if (this._validPosition && this.IsCollisionClear())
            return !Mathfx.Approx(this._targetAttachmentPoint.Position, Vector3.zero, 1f);
        return false;
    }
}
