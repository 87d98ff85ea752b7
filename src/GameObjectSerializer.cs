using System.IO;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// A network object that goes into the server save: its prefab, position and rotation, then the
/// data of each IComponentSerializable on it, by type name, so a part the prefab no longer has is
/// skipped on load, then its stats.
/// </summary>
public class GameObjectSerializer : RefTrackedBehavior<GameObjectSerializer>
{
    public void WriteObject(BinaryWriter writer)
    {
        writer.Write(networkView.ToPrefabString().Replace("(Clone)", string.Empty).Trim());
        Vector3 position = transform.position;
        Quaternion rotation = transform.rotation;
        writer.Write(position.x);
        writer.Write(position.y);
        writer.Write(position.z);
        writer.Write(rotation.x);
        writer.Write(rotation.y);
        writer.Write(rotation.z);
        writer.Write(rotation.w);
        IComponentSerializable[] parts = GetComponents<IComponentSerializable>();
        writer.Write(parts.Length);
        foreach (IComponentSerializable part in parts)
        {
            var stream = new uLink.BitStream(false);
            part.Serialize(stream);
            byte[] data = stream._data;
            writer.Write(part.GetType().Name);
            writer.Write(data.Length);
            writer.Write(data);
        }
        // Then its stats, all of them, in the layout EntityStats.ReadSaveDataServer reads (none
        // without stats).
        var stats = new uLink.BitStream(false);
        if (GetComponent<EntityStats>() != null)
        {
            GetComponent<EntityStats>().WriteOwnerUpdate(stats, true);
        }
        writer.Write(stats._data.Length);
        writer.Write(stats._data);
    }

    /// <summary>
    /// Spawns the saved object through NetworkManager and restores its parts; null when the prefab
    /// is unknown.
    /// </summary>
    public static GameObject ReadObject(BinaryReader reader)
    {
        string prefab = reader.ReadString();
        var position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        var rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        GameObject spawned = Singleton<NetworkManager>.Instance.NetInstantiate(prefab, position, rotation, GameManager.GetSceneTime());
        if (spawned == null)
        {
            Debug.LogError("Saved object has no network prefab: " + prefab);
        }
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            string typeName = reader.ReadString();
            byte[] data = reader.ReadBytes(reader.ReadInt32());
            IComponentSerializable part = spawned == null ? null : spawned.GetComponents<IComponentSerializable>().FirstOrDefault(x => x.GetType().Name == typeName);
            if (part != null)
            {
                part.DeSerialize(new uLink.BitStream(data, false));
            }
        }
        byte[] stats = reader.ReadBytes(reader.ReadInt32());
        if (stats.Length > 0 && spawned != null && spawned.GetComponent<EntityStats>() != null)
        {
            spawned.GetComponent<EntityStats>().ReadSaveDataServer(new uLink.BitStream(stats, false));
        }
        return spawned;
    }
}
