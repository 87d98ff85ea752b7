using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Owns the passive structure pieces of one 40 m ownership cell. Every change is a command row
/// (attach, or removal by removal-point cell): the server applies it at once and sends it to the
/// clients, which queue and apply it in ProcessCommandBuffer. Applying a piece instantiates it
/// and registers its attachment points with ConstructionManager. The server save holds its pieces
/// as their command rows; a destroyed manager takes its pieces and their points with it, but for
/// the points that another manager's pieces share.
/// </summary>
public class StructureManager : RefTrackedBehavior<StructureManager>, IStructureManager, IComponentSerializable
{
    private readonly Dictionary<long, AttachmentData> _attachments = new Dictionary<long, AttachmentData>();
    private readonly Dictionary<long, GameObject> _instances = new Dictionary<long, GameObject>();
    private readonly List<StructureCommandBufferRow> _commandBuffer = new List<StructureCommandBufferRow>();

    protected override void NetworkStart()
    {
        RemoveAll();
        _commandBuffer.Clear();
    }

    public override void OnNetDestroy()
    {
        base.OnNetDestroy();
        RemoveAll();
    }

    private void RemoveAll()
    {
        foreach (long key in new List<long>(_attachments.Keys))
        {
            Remove(key);
        }
    }

    public void AttachPassiveObject(string prefabName, Vector3 position, Quaternion rotation, int localAttachmentIndex = 0)
    {
        Attach(Singleton<NetworkObjectPool>.Instance.GetAttachmentId(prefabName), ConstructionManager.GetCell(position), ConstructionManager.GetRotationKey(rotation), (byte)localAttachmentIndex);
    }

    private void Attach(int id, long cell, sbyte rotationKey, byte localAttachmentIndex)
    {
        Apply(new StructureCommandBufferRow
        {
            Prefab = Singleton<NetworkObjectPool>.Instance.GetConstructionAttachmentById(id),
            Cell = cell,
            RotationKey = rotationKey,
            LocalAttachmentIndex = localAttachmentIndex
        });
        RPC("RPCStructureCommand", uLink.RPCMode.Others, id, cell, rotationKey, localAttachmentIndex, false);
    }

    /// <summary>
    /// Format: the count of pieces, then each piece's attachment id, cell, rotation key and local
    /// attachment index. DeSerialize attaches them again as AttachPassiveObject does.
    /// </summary>
    public void Serialize(uLink.BitStream stream)
    {
        stream.WriteInt32(_attachments.Count);
        foreach (AttachmentData data in _attachments.Values)
        {
            StructureCommandBufferRow row = data.CommandRow;
            stream.WriteInt32(Singleton<NetworkObjectPool>.Instance.GetAttachmentId(row.Prefab.name));
            stream.Write(row.Cell);
            stream.Write(row.RotationKey);
            stream.WriteByte(row.LocalAttachmentIndex);
        }
    }

    public void DeSerialize(uLink.BitStream stream)
    {
        int count = stream.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            Attach(stream.ReadInt32(), stream.Read<long>(), stream.Read<sbyte>(), stream.ReadByte());
        }
    }

    public ItemInstance RemoveAttachmentServer(Vector3 anchorPosition)
    {
        return RemoveAttachmentServer(ConstructionManager.GetCell(anchorPosition));
    }

    /// <summary>
    /// Passive pieces give nothing back, so this always returns null.
    /// </summary>
    public ItemInstance RemoveAttachmentServer(long cell)
    {
        if (Remove(cell))
        {
            RPC("RPCStructureCommand", uLink.RPCMode.Others, 0, cell, (sbyte)0, (byte)0, true);
        }
        return null;
    }

    /// <summary>
    /// Sends every piece of this cell to a joining player.
    /// </summary>
    public void InitializeClient(uLink.NetworkPlayer player)
    {
        foreach (AttachmentData data in _attachments.Values)
        {
            StructureCommandBufferRow row = data.CommandRow;
            int id = Singleton<NetworkObjectPool>.Instance.GetAttachmentId(row.Prefab.name);
            RPC("RPCStructureCommand", player, id, row.Cell, row.RotationKey, row.LocalAttachmentIndex, false);
        }
    }

    [uLink.RPC]
    public void RPCStructureCommand(int attachmentId, long cell, sbyte rotationKey, byte localAttachmentIndex, bool isRemoval)
    {
        if (uLink.Network.isServer)
            return;
        _commandBuffer.Add(new StructureCommandBufferRow
        {
            Prefab = isRemoval ? null : Singleton<NetworkObjectPool>.Instance.GetConstructionAttachmentById(attachmentId),
            Cell = cell,
            RotationKey = rotationKey,
            LocalAttachmentIndex = localAttachmentIndex,
            IsRemoval = isRemoval
        });
        ProcessCommandBuffer();
    }

    public void ProcessCommandBuffer()
    {
        for (int i = 0; i < _commandBuffer.Count; i++)
        {
            if (_commandBuffer[i].IsRemoval)
                Remove(_commandBuffer[i].Cell);
            else
                Apply(_commandBuffer[i]);
        }
        _commandBuffer.Clear();
    }

    /// <summary>
    /// A piece is keyed by the cell of its removal point (or of its anchor if it has none); a
    /// piece already held under that key is not placed twice.
    /// </summary>
    private void Apply(StructureCommandBufferRow row)
    {
        ConstructionAttachment prefab = row.Prefab;
        AttachmentPoint local = prefab.LocalAttachmentPoints[row.LocalAttachmentIndex];
        AttachmentData data = new AttachmentData
        {
            Prefab = prefab,
            AttachmentPosition = ConstructionManager.GetVectorFromCell(row.Cell),
            AttachmentRotation = ConstructionManager.GetQuaternionFromKey(row.RotationKey),
            AttachmentPoints = new AttachmentPoint[prefab.AttachmentPoints.Length],
            LocalAttachmentIndex = row.LocalAttachmentIndex,
            CommandRow = row
        };
        ConstructionManager.GetAttachedTransform(data.AttachmentPosition, data.AttachmentRotation, local.Position, local.Rotation, out data.Position, out data.Rotation);

        long key = row.Cell;
        for (int i = 0; i < prefab.AttachmentPoints.Length; i++)
        {
            AttachmentPoint point = prefab.AttachmentPoints[i];
            point.Position = data.Rotation * point.Position + data.Position;
            point.Rotation = data.Rotation * point.Rotation;
            data.AttachmentPoints[i] = point;
            if (point.Type == EStructureAttachmentPointType.RemovalPoint)
                key = ConstructionManager.GetCell(point.Position);
        }
        if (_attachments.ContainsKey(key))
            return;

        _attachments[key] = data;
        RegisterPoints(data);
        GameObject instance = (GameObject)Instantiate(prefab.gameObject, data.Position, data.Rotation);
        instance.transform.parent = transform;
        _instances[key] = instance;
    }

    private bool Remove(long key)
    {
        AttachmentData data;
        if (!_attachments.TryGetValue(key, out data))
            return false;
        _attachments.Remove(key);

        ConstructionManager manager = Singleton<ConstructionManager>.Instance;
        for (int i = 0; i < data.AttachmentPoints.Length; i++)
        {
            long cell = ConstructionManager.GetCell(data.AttachmentPoints[i].Position);
            StructureAttachmentPoint registered;
            if (manager.AttachmentPoints[data.AttachmentPoints[i].Type].TryGetValue(cell, out registered) && ReferenceEquals(registered.Structure, this))
                manager.UnRegisterAttachmentPoint(cell, data.AttachmentPoints[i].Type);
        }
        // Points shared with the remaining pieces, under every manager, are offered again.
        foreach (StructureManager other in GetAll())
        {
            foreach (AttachmentData remaining in other._attachments.Values)
            {
                other.RegisterPoints(remaining);
            }
        }

        Destroy(_instances[key]);
        _instances.Remove(key);
        return true;
    }

    private void RegisterPoints(AttachmentData data)
    {
        for (int i = 0; i < data.AttachmentPoints.Length; i++)
        {
            AttachmentPoint point = data.AttachmentPoints[i];
            Singleton<ConstructionManager>.Instance.RegisterAttachmentPoint(ConstructionManager.GetCell(point.Position), point.Type, this, ConstructionManager.GetRotationKey(point.Rotation));
        }
    }
}
