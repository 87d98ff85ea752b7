/*
 * Keeps the registry of item definitions by id, and gives items to inventories or spawns them into
 * the world. Static items are built in the constructor, and items registered later get ids
 * counting up from 20000. Giving runs as a coroutine that splits a count into full stacks, keeps
 * the target's sync suspended, and drops stacks that do not fit as world items near it. Clients
 * request items by RPC, and the server honours only senders whose identity is admin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Network = uLink.Network;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using BitStream = uLink.BitStream;

public class GlobalItemManager : Singleton<GlobalItemManager>
{
    private readonly Dictionary<int, IItem> _items;
    /// <summary>
    /// Runtime ids start at 20000 and are kept apart from static ids as long as those stay below
    /// it.
    /// </summary>
    private int _nextItemId = 20000;

    public GlobalItemManager()
    {
        var staticItems = StaticItemBuilder.BuildStaticItems();
        // ToDictionary throws if two static items share an id.
        _items = staticItems.ToDictionary(x => x.ItemId);
    }

    public int MaxStaticItemId()
    {
        return _items.Max(x => x.Key);
    }

    public IItem GetItem(int itemId)
    {
        IItem item;
        // An unknown id gives null rather than an exception.
        return !_items.TryGetValue(itemId, out item) ? null : item;
    }

    public static void DestroyItem(ItemInstance item)
    {

    }

    public static void SpawnWorldItem(ItemInstance item, IStorable storage)
    {
        SpawnWorldItemNice(item, storage.GetGameObject().transform.position);
    }

    public static GameObject SpawnWorldItem(ItemInstance item, Vector3 position, Vector3 velocity, ITrackedObject owner = null)
    {
        // A world item gets a random rotation when none is given.
        return SpawnWorldItem(item, position, velocity, Quaternion.Euler(Random.insideUnitSphere * 360f), owner);
    }

    public static GameObject SpawnWorldItem(ItemInstance item, Vector3 position, Vector3 velocity, Quaternion rotation, ITrackedObject owner = null)
    {
        if (item == null || item.Item == null)
        {
            return null;
        }
        GameObject prefab = Singleton<NetworkManager>.Instance.NetInstantiate(item.Item.GetWorldPrefabName(), position, rotation, GameManager.GetSceneTime());
        // The rigidbody is set right after instantiation so position, velocity and a random spin
        // apply at once.
        prefab.GetComponent<Rigidbody>().position = position;
        prefab.GetComponent<Rigidbody>().velocity = velocity;
        prefab.GetComponent<Rigidbody>().rotation = rotation;
        prefab.GetComponent<Rigidbody>().angularVelocity = Random.insideUnitSphere * 3f;

        var storable = prefab.GetComponentByInterface<IStorable>();
        // World-item storage holds a single stack.
        storable.Capacity = 1;
        storable.GiveItemServer(item);
        return prefab;
    }

    public void GiveItem(NetworkPlayer player, IItem item, int count)
    {
        if (Network.isClient)
        {
            GiveItemClient(item, count);
            return;
        }

        // Server path: throws when the player's entity has no Inventory or the item is unique.
        var inv = GameManager.GetPlayerEntity(player).GetComponentByInterface<Inventory>();
        if (inv == null)
            throw new Exception("GiveItem failed, entity doesn't have inventory");

        if (item.IsUnique())
            throw new NotSupportedException("Not here yet");

        GiveItem(item, count, inv);
    }

    public void GiveItem(IItem item, int count, IStorable inv)
    {
        StartCoroutine(GiveItemRecursive(item, count, inv));
    }

    public void GiveItem(EItemCode item, int count, IStorable inv)
    {
        GiveItem(GetItem((int)item), count, inv);
    }

    private IEnumerator GiveItemRecursive(IItem item, int count, IStorable inv)
    {
        // Sync stays suspended while stacks are added and is resumed once at the end.
        inv.SuspendSync();
        Transform remoteTransform = inv.GetGameObject().transform;

        while (count > 0)
        {
            // Example: 250 of an item with MaxStackSize 100 gives stacks of 100, 100 and 50, one
            // every 0.05 s.
            int currentCount = Math.Min(item.MaxStackSize, count);
            var newInstance = new ItemInstance(item, currentCount);
            if (!inv.GiveItemServer(newInstance))
            {
                // A stack the inventory refuses is dropped as a world item near the inventory.
                SpawnWorldItemNice(newInstance, remoteTransform.position);
            }

            count -= currentCount;
            yield return new WaitForSeconds(.05f);

            // The inventory can go away during the wait; the rest of the count is then not given.
            if (inv == null) break;
        }

        if (inv != null)
        {
            inv.ResumeSync();
        }
    }

    public static void SpawnWorldItemNice(ItemInstance newInstance, Vector3 position)
    {
        Vector3 spawnOffset = Random.insideUnitSphere;
        // Drops appear 1.5 units up plus a random offset within a unit sphere, with small random
        // velocity, so several drops scatter.
        SpawnWorldItem(newInstance, position + Vector3.up * 1.5f + spawnOffset, Random.insideUnitSphere);
    }

    public void RegisterItem(IItem item)
    {
        // The check uses the id the item carries before registration; a match is logged and the
        // item is left unchanged.
        if (_items.ContainsKey(item.ItemId))
        {
            Debug.Log("Item already registered: " + item.ItemId); 
            return;
        }
        // The item's id is overwritten with the next runtime id.
        item.ItemId = _nextItemId++;
        _items[item.ItemId] = item;
    }

    public ItemInstance ConstructItem(EItemCode item, int stackSize)
    {
        return new ItemInstance(GetItem((int)item), stackSize);
    }

    public void GiveItemClient(IItem item, int count)
    {
        var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();

        if (item.IsUnique())
        {
            throw new NotSupportedException("Non unique item created on client? whats the deal...");
        }
        else
        {
            // Layout is a unique flag (false here), then item id, then count, read in that order
            // by GiveItemRPC.
            stream.Stream.WriteBoolean(false);
            stream.Stream.Write(item.ItemId);
            stream.Stream.Write(count);

        }
        RPCS("GiveItemRPC", NetworkPlayer.server, true, stream);
    }

    public void GiveItemClient(int itemId, int count)
    {
        IItem item = GetItem(itemId);
        if (item == null) throw new Exception("Can't give item that client doesn't know about");
        GiveItemClient(item, count);
    }

    [uLink.RPC]
    private void GiveItemRPC(BitStream stream, NetworkMessageInfo info)
    {
        // Non-admin senders are ignored without a reply.
        if (!Singleton<GameManager>.Instance.GetIdentity(info.sender).IsAdmin)
            return;

        bool unique = stream.ReadBoolean();
        if (unique)
        {
        }
        else
        {
            int itemId = stream.ReadInt32();
            int count = stream.ReadInt32();
            var item = GetItem(itemId);
            // Goes through the server GiveItem, so the items land in the sender's own inventory.
            GiveItem(info.sender, item, count);
        }
    }

    public Dictionary<int, IItem> GetItems()
    {
        // Returns the live dictionary, not a copy, so changes through it alter the registry.
        return _items;
    }

}
