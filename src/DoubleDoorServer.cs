/*
 * Server authority for the two-leaf door. When BaseUsableDevice raises begin use, OnBeginUseEvent
 * requires a living player who owns the network view or is touching the door. That player must
 * also be on the ownership stake at the door's position, or own the structure when there is no
 * stake. The door then toggles, broadcasts DOP as a buffered RPC, and schedules a navmesh rebuild
 * for 2 s later. Update animates like the client and switches teleporters and colliders; _moving
 * lets it go idle once the target is reached.
 */
using UnityEngine;

[RequireComponent(typeof(BaseUsableDevice))]
public class DoubleDoorServer : HurtMonoBehavior
{
    public bool IsOpen;
    public Transform LeftSide;
    public GameObject LeftDoorTeleporter;
    public Collider LeftDoorCollider;

    public Transform RightSide;
    public GameObject RightDoorTeleporter;
    public Collider RightDoorCollider;
    public Collider DoorCollider;
    public GameObject ClosedTeleporter;
    /// <summary>
    /// Cached collider states, so enabled is written only when the wanted value changes.
    /// </summary>
    private bool _openColliderEnabled;
    public float LeftSideRotationOpen;
    public float RightSideRotationOpen;
    private DynamicStructureManager _constructedItem;

    private float _targetRotation;
    public float RotationSpeed = 50;
    private float _rotation;
    public Bounds Bounds;
    private BaseUsableDevice _usable;
    public bool UpdateNavMesh;

    private void Awake()
    {
        _constructedItem = GetComponent<DynamicStructureManager>();
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;
        // Seeded from the collider's state in the scene, replacing the field's initial true;
        // _openColliderEnabled starts false.
        _closedColliderEnabled = DoorCollider.enabled;
    }

    private bool _closedColliderEnabled = true;
    private bool _moving;

    public override void OnNetInstantiate()
    {
        _targetRotation = 0;
        _rotation = 0;
        IsOpen = false;
        LeftSide.localRotation = Quaternion.identity;
        RightSide.localRotation = Quaternion.identity;
        // Forces one Update pass; since rotation already equals the target, that pass turns every
        // teleporter off and clears _moving.
        _moving = true;
        UpdateNavmesh();
    }

    /// <summary>
    /// Checks run in order: authority first, then the stake's authorized list, or the structure
    /// owner when no stake covers this position. Any failed check returns with no change and no
    /// message.
    /// </summary>
    private void OnBeginUseEvent(WorldItemInteractServer usedBy)
    {
        if (!HasAuthority(usedBy.Owner))
        {
            return;
        }

        OwnershipStake ownerStake = ConstructionManager.Instance.GetOwnerStake(transform.position);
        if (ownerStake != null)
        {
            if (!ownerStake.AuthorizedPlayers.Contains(usedBy.OwnerIdentity))
            {
                return;
            }
        }
        else
        {
            if(usedBy.OwnerIdentity != _constructedItem.OwnerIdentity)
            {
                return;
            }
        }

        IsOpen = !IsOpen;
        UpdateTargetValue();
        // Dropping the old buffered DOP before buffering the new one leaves late joiners with only
        // the current state.
        RemoveRPCsByName("DOP");
        RPC("DOP", uLink.RPCMode.OthersBuffered, IsOpen);
        // Cancelling first restarts the 2 s delay, so quick toggles cause a single rebuild after
        // the last one.
        CancelInvoke("UpdateNavmesh");
        Invoke("UpdateNavmesh", 2);
    }

    /// <summary>
    /// Dead players get false, the network view's owner gets true, and everyone else depends on the
    /// usable's touch set.
    /// </summary>
    public bool HasAuthority(uLink.NetworkPlayer player)
    {

        GameObject playerEntity = GameManager.GetPlayerEntity(player);
        PlayerStatManager pstats = playerEntity.GetComponent<PlayerStatManager>();
        if (pstats.Dead)
        {
            return false;
        }

        if (networkView.owner == player)
        {
            return true;
        }
        if (_usable == null)
        {
            Debug.LogError("User trying to get permissions on storage without usable");
            return false;
        }

        return _usable.IsAllowed(pstats.InteractServer);
    }

    private void Update()
    {
        if (!_moving)
        {
            return;
        }

        // On arrival all teleporters are turned off and Update stops working until
        // UpdateTargetValue sets _moving again.
        if (Mathf.Approximately(_rotation, _targetRotation))
        {
            ClosedTeleporter.SetActive(false);
            LeftDoorTeleporter.SetActive(false);
            RightDoorTeleporter.SetActive(false);
            _moving = false;
            return;
        }
        _rotation = Mathf.MoveTowards(_rotation, _targetRotation, RotationSpeed * Time.deltaTime);
        LeftSide.localRotation = Quaternion.AngleAxis(LeftSideRotationOpen * _rotation, Vector3.up);
        RightSide.localRotation = Quaternion.AngleAxis(RightSideRotationOpen * _rotation, Vector3.up);
        // Both checks also require the direction of travel. An opening door drops the closed
        // collider once past 0.02, and a closing door drops the open colliders as soon as it
        // starts moving.
        SetClosedCollider(_rotation < 0.02f && Mathf.Approximately(_targetRotation, 0));
        SetOpenColliders(_rotation > 0.98f && Mathf.Approximately(_targetRotation, 1));

        // The closed teleporter is active only while closing below 0.1; the leaf teleporters are
        // active only while opening above 0.9.
        if (_rotation < 0.1f && Mathf.Approximately(_targetRotation, 0))
        {
            ClosedTeleporter.SetActive(true);
        }
        else
        {
            ClosedTeleporter.SetActive(false);
        }

        if (_rotation > 0.9f && Mathf.Approximately(_targetRotation, 1))
        {
            RightDoorTeleporter.SetActive(true);
            LeftDoorTeleporter.SetActive(true);
        }
        else
        {
            RightDoorTeleporter.SetActive(false);
            LeftDoorTeleporter.SetActive(false);
        }
    }

    private void SetClosedCollider(bool val)
    {
        if (_closedColliderEnabled == val)
        {
            return;
        }
        _closedColliderEnabled = val;
        DoorCollider.enabled = val;
    }

    private void SetOpenColliders(bool val)
    {
        if (_openColliderEnabled == val)
        {
            return;
        }
        _openColliderEnabled = val;
        LeftDoorCollider.enabled = val;
        RightDoorCollider.enabled = val;
    }

    /// <summary>
    /// Rebuilds only on the server and only when UpdateNavMesh is set. Bounds is shifted by the
    /// position alone, ignoring rotation and scale; for example, center (0,1,0) on a door at
    /// (10,0,5) gives (10,1,5).
    /// </summary>
    private void UpdateNavmesh()
    {
        if (uLink.Network.isServer)
        {
            if (UpdateNavMesh)
            {
                Bounds b = Bounds;
                b.center += transform.position;
                NavmeshManager.Instance.UpdateGraph(b);
            }
        }
    }

    private void UpdateTargetValue()
    {
        _targetRotation = (IsOpen ? 1 : 0);
        _moving = true;
    }

    /// <summary>
    /// Draws the same world-space box that UpdateNavmesh sends.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position + Bounds.center, Bounds.size);
    }

    
}
