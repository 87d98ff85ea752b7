/*
 * Server authority for the garage door. It uses the same authority and ownership checks as the
 * double door before toggling. It broadcasts DOP as a buffered RPC and schedules a navmesh rebuild
 * for 2 s later. Update mirrors the client's motion and collider rule, and activates Teleporter
 * near the closed end of travel.
 */
using UnityEngine;

[RequireComponent(typeof(BaseUsableDevice))]
public class GarageDoorServer : HurtMonoBehavior
{
    public bool IsOpen;
    public Transform Door;
    private Collider _doorCollider;
    private DynamicStructureManager _constructedItem;
    public float RotationOpen;

    public GameObject Teleporter;

    private float _targetRotation;
    public float RotationSpeed = 50;
    private float _rotation;
    public Bounds Bounds;
    private BaseUsableDevice _usable;

    private void Awake()
    {
        _constructedItem = GetComponent<DynamicStructureManager>();
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;
        _doorCollider = Door.GetComponentInChildren<Collider>();
        // Runs a rebuild at Awake; UpdateNavmesh does nothing off the server.
        UpdateNavmesh();
    }

    /// <summary>
    /// Any failed check returns silently, and the door stays as it is.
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
            if (usedBy.OwnerIdentity != _constructedItem.OwnerIdentity)
            {
                return;
            }
        }

        IsOpen = !IsOpen;
        UpdateTargetValue();
        // Clears every buffered RPC on this view, not only DOP, before buffering the new state.
        RemoveAllRPCs();
        RPC("DOP", uLink.RPCMode.OthersBuffered, IsOpen);
        CancelInvoke("UpdateNavmesh");
        Invoke("UpdateNavmesh", 2);
    }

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
        // Update has no idle flag, so this check runs every frame and keeps the teleporter off at
        // rest.
        if (Mathf.Approximately(_rotation, _targetRotation))
        {
            Teleporter.SetActive(false);
            return;
        }
        _rotation = Mathf.MoveTowards(_rotation, _targetRotation, RotationSpeed * Time.deltaTime);
        Door.localRotation = Quaternion.AngleAxis(RotationOpen * _rotation, Vector3.right);
        _doorCollider.enabled = !_rotation.Between(.25f, .99f);
        // The teleporter is on while the fraction is between 0 and .1, whether the door is opening
        // or closing.
        Teleporter.SetActive(_rotation.Between(0, .1f));
    }

    /// <summary>
    /// Unlike the double door, this has no flag check, so every call on the server rebuilds.
    /// </summary>
    private void UpdateNavmesh()
    {
        if (uLink.Network.isServer)
        {
            Bounds b = Bounds;
            b.center += transform.position;
            NavmeshManager.Instance.UpdateGraph(b);
        }
    }

    private void UpdateTargetValue()
    {
        _targetRotation = (IsOpen ? 1 : 0);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position + Bounds.center, Bounds.size);
    }
}
