using System;
using System.Collections;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>
/// Saves and loads the server's world: the known players (Steam id, name, admin) and every
/// GameObjectSerializer object. Saves are files under Application.persistentDataPath/Saves.
/// </summary>
public class GameSerializer : Singleton<GameSerializer>
{
    private const int SaveVersion = 1;

    public static string GetSavePath(string saveName)
    {
        return Path.Combine(Application.persistentDataPath, "Saves", saveName + ".sav");
    }

    /// <summary>
    /// Writes the save a frame after it is asked for; the file is replaced only once it is complete.
    /// With logResult the outcome is logged.
    /// </summary>
    public IEnumerator SaveServer(string saveName, bool logResult)
    {
        yield return null;
        string path = GetSavePath(saveName);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            GameObjectSerializer[] objects = GameObjectSerializer.GetAll().ToArray();
            using (var writer = new BinaryWriter(File.Create(path + ".tmp")))
            {
                writer.Write(SaveVersion);
                writer.Write(Singleton<GameManager>.Instance.ServerConfig.Map);
                PlayerIdentity[] identities = Singleton<GameManager>.Instance.GetAllIdentities().ToArray();
                writer.Write(identities.Length);
                foreach (PlayerIdentity identity in identities)
                {
                    writer.Write(identity.SteamId.m_SteamID);
                    writer.Write(identity.Name ?? string.Empty);
                    writer.Write(identity.IsAdmin);
                }
                writer.Write(objects.Length);
                foreach (GameObjectSerializer obj in objects)
                {
                    obj.WriteObject(writer);
                }
            }
            File.Copy(path + ".tmp", path, true);
            File.Delete(path + ".tmp");
            if (logResult)
            {
                Debug.Log("Saved " + objects.Length + " objects to " + path);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save server " + saveName + ": " + e.Message);
        }
    }

    /// <summary>
    /// Replaces the saved objects of the running server with those of the save and merges its
    /// players into the known ones.
    /// </summary>
    public void LoadServer(string saveName)
    {
        string path = GetSavePath(saveName);
        if (!File.Exists(path))
        {
            Debug.LogError("No save named " + saveName + " (" + path + ")");
            return;
        }
        using (var reader = new BinaryReader(File.OpenRead(path)))
        {
            if (reader.ReadInt32() != SaveVersion)
            {
                Debug.LogError("Save " + saveName + " has an unknown format");
                return;
            }
            string map = reader.ReadString();
            int identityCount = reader.ReadInt32();
            for (int i = 0; i < identityCount; i++)
            {
                PlayerIdentity identity = Singleton<GameManager>.Instance.GetOrCreateIdentity(new CSteamID(reader.ReadUInt64()), reader.ReadString());
                identity.IsAdmin |= reader.ReadBoolean();
            }
            foreach (GameObjectSerializer obj in GameObjectSerializer.GetAll().ToArray())
            {
                Singleton<NetworkManager>.Instance.NetDestroy(obj.networkView);
            }
            int objectCount = reader.ReadInt32();
            for (int i = 0; i < objectCount; i++)
            {
                GameObjectSerializer.ReadObject(reader);
            }
            Debug.Log("Loaded " + objectCount + " objects of map " + map + " from " + path);
        }
    }
}
