/*
 * Lets a placed object be removed through the construction system, and carries its owner across
 * serialization. On network instantiation it converts RemovalAttachmentPoint to world space and
 * registers it in ConstructionManager under the resulting cell. OnNetDestroy later unregisters
 * that cell. Removal drops any storage contents, destroys the network object and returns an
 * optional refund item. Serialize and DeSerialize write and read the owner's Steam ID behind a
 * presence flag.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class DynamicStructureManager : GameObjectSerializer, IStructureManager, IComponentSerializable
{
    public AttachmentPoint RemovalAttachmentPoint;

    public AttachmentPoint LocalAttachmentPoint;

    public PlayerIdentity OwnerIdentity;

    public bool DisableRemoval;

    public EItemCode RefundItem;

    public int RefundStackSize;

    private Quaternion _quatRot;

    private long _attachmentCell;

    public override void OnNetInstantiate()
    {
        InitializeAttachmentPoints();
        // Cleared on every instantiation; in this class only DeSerialize sets it again.
        OwnerIdentity = null;
    }

    public ItemInstance RemoveAttachmentServer(Vector3 anchorPosition)
    {
        // Dropping storage and destroying the network object happen only on a server with a
        // GameManager, but the refund below is built in either case.
        if (uLink.Network.isServer && Singleton<GameManager>.HasInstance())
        {
            GameObjectExtensions.GetComponentByInterface<IStorable>(base.gameObject)?.DropAll();
            Singleton<NetworkManager>.Instance.NetDestroy(base.networkView);
        }
        // A zero RefundStackSize means no refund and a null result.
        if (RefundStackSize != 0)
        {
            return Singleton<GlobalItemManager>.Instance.ConstructItem(RefundItem, RefundStackSize);
        }
        return null;
    }

    public ItemInstance RemoveAttachmentServer(long cell)
    {
        // The cell is ignored; this path removes the object the same way as the position overload.
        return RemoveAttachmentServer(Vector3.zero);
    }

    private void InitializeAttachmentPoints()
    {
        if (!DisableRemoval)
        {
            AttachmentPoint removalAttachmentPoint = RemovalAttachmentPoint;
            // The local offset is rotated by the object's rotation and added to its position: an
            // object at (10,0,0) turned 90° about Y with offset (1,0,0) gives world (10,0,-1).
            _quatRot = base.transform.rotation * removalAttachmentPoint.Rotation;
            removalAttachmentPoint.Position = base.transform.rotation * removalAttachmentPoint.Position + base.transform.position;
            // The cell is kept so OnNetDestroy unregisters the same entry that was registered
            // here.
            _attachmentCell = ConstructionManager.GetCell(removalAttachmentPoint.Position);
            Singleton<ConstructionManager>.Instance.RegisterAttachmentPoint(_attachmentCell, EStructureAttachmentPointType.RemovalPoint, this, ConstructionManager.GetRotationKey(_quatRot));
        }
    }

    public void AttachPassiveObject(string prefabName, Vector3 position, Quaternion rotation, int localAttachmentIndex = 0)
    {
    }

    public void OnDrawGizmos()
    {
        // Editor gizmos use the same local-to-world conversion as InitializeAttachmentPoints: the
        // removal point is white with red up and blue forward, and the local attachment point is
        // white with cyan up and green forward.
        Quaternion removalPointRotation = base.transform.rotation * RemovalAttachmentPoint.Rotation;
        Vector3 removalPointPosition = base.transform.position + base.transform.rotation * RemovalAttachmentPoint.Position;
        Gizmos.color = Color.white;
        Gizmos.DrawSphere(removalPointPosition, 0.07f);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(removalPointPosition, removalPointPosition + removalPointRotation * Vector3.up);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(removalPointPosition, removalPointPosition + removalPointRotation * Vector3.forward);
        Quaternion attachPointRotation = base.transform.rotation * LocalAttachmentPoint.Rotation;
        Vector3 attachPointPosition = base.transform.position + base.transform.rotation * LocalAttachmentPoint.Position;
        Gizmos.color = Color.white;
        Gizmos.DrawSphere(attachPointPosition, 0.07f);
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(attachPointPosition, attachPointPosition + attachPointRotation * Vector3.up);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(attachPointPosition, attachPointPosition + attachPointRotation * Vector3.forward);
    }

    public void OnNetDestroy()
    {
        // Follows the same DisableRemoval guard as registration, so an object with removal
        // disabled unregisters nothing.
        if (!DisableRemoval)
        {
            Singleton<ConstructionManager>.Instance.UnRegisterAttachmentPoint(_attachmentCell, EStructureAttachmentPointType.RemovalPoint);
        }
    }

    public void Serialize(uLink.BitStream stream)
    {
        if (OwnerIdentity != null)
        {
            // The format is a boolean flag followed by the 64-bit Steam ID, which is written only
            // when the flag is true.
            stream.WriteBoolean(value: true);
            stream.WriteUInt64(OwnerIdentity.SteamId.m_SteamID);
        }
        else
        {
            stream.WriteBoolean(value: false);
        }
    }

    public void DeSerialize(uLink.BitStream stream)
    {
        // A false flag leaves OwnerIdentity as it was.
        if (!stream.ReadBoolean())
        {
            return;
        }
        ulong steamId = stream.ReadUInt64();
        OwnerIdentity = Singleton<GameManager>.Instance.GetIdentity(steamId);
        // An ID with no matching player record leaves OwnerIdentity null and only logs a warning.
        if (OwnerIdentity == null)
        {
            Debug.LogWarning("Owner of structure not found in player data " + steamId);
        }
    }
}
