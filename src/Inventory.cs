using uLink;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;
using Assets.Scripts.Core;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;
using NetworkViewID = uLink.NetworkViewID;
using NetworkMessageInfo = uLink.NetworkMessageInfo;
using BitStream = uLink.BitStream;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Handles a collection of items as well as the access of them
/// </summary>
public class Inventory : SlowUpdater, IComponentSerializable, Assets.Scripts.Core.IStorable
{
	/// <summary>
	/// Items is always allocated at this size. Capacity only limits how many slots are in use, so
	/// Capacity must stay at or below this.
	/// </summary>
	public const int MAX_ITEMS = 500;
	
	private EntityStats _stats;
	//If this inventory is destroyed by wolrb items when it has no items. Used for corpses
	public bool DestroyOnEmpty = false;
	
	//Contains reference to gui prefab which gets instantiated and shown
	//to a user when this inventory is accessed
	public string DefaultGUIPrefab = null;

	//The number of items in this inventory by default
	public int DefaultCapacity = 50;

	//Contains the init state of the inventory for spawn items
	private byte[] _spawnItemsBuffer = null;

	/// <summary>
	/// Players who already got a full sync when they started touching this storage. It is emptied
	/// on Awake and NetworkStart.
	/// </summary>
	private HashSet<WorldItemInteractServer> _cleanUsers = new HashSet<WorldItemInteractServer>();
	private bool _isServer = false;

	/// <summary>
	/// The array and restriction map exist before Awake, so ClearItems and GiveStartingLoot can
	/// index them straight away.
	/// </summary>
	public Inventory()
	{
		Items = new ItemInstance[MAX_ITEMS];
		SlotRestrictions = new Dictionary<int, ESlotType>();
	}

	public event InvalidatedEventHandler Invalidated;

	public int Capacity { get; set; }
	public GameObject GUIPrefab { get; set; }
	public float ItemTickDelay = 3;
	public bool SyncSuspended { get; private set; }
	public Dictionary<int, ESlotType> SlotRestrictions { get; set; }
	//Due to array caching, the server whould have the same player indexes readonly
	public int[] ReadOnlySlots;
	public ItemInstance[] Items { get; set; }
	/// <summary>
	/// By default has no readonly slots. Used for backpacks. The authority bit must always be updated!!!
	/// </summary>
	public bool ProxiesRequireSync = false;

	public ELootConfig StartingItemLootConfig = ELootConfig.None;
	public EItemCode[] StartingLoot = new EItemCode[0];

	[UnityEngine.SerializeField]
	private int _startingFreeSlots;
	private BaseUsableDevice _usableBase;
	private bool _hasItem;

	/// <summary>
	/// Capacity is set before GiveStartingLoot because GiveItemServer only fills slots below
	/// Capacity.
	/// </summary>
	public virtual void Awake()
	{
		_stats = GetComponent<EntityStats>();
		Capacity = DefaultCapacity;
		ClearItems();
		GiveStartingLoot();
		SyncSuspended = false;
		_cleanUsers.Clear();
		_spawnItemsBuffer = null;

		_usableBase = GetComponent<BaseUsableDevice>();
		//Subscribe to interaction if type usable
		if(_usableBase != null)
		{
			_usableBase.OnStartTouch += OnStartTouch;
		}
	}

	/// <summary>
	/// This repeats the Awake reset for networked start. GiveStartingLoot consumes any saved spawn
	/// buffer before it is set back to null, so a snapshot is replayed at most once. _isServer is
	/// cached here for SlowUpdate.
	/// </summary>
	public override void NetworkStart()
	{
		Capacity = DefaultCapacity;
		ClearItems();
		GiveStartingLoot();
		SyncSuspended = false;
		_cleanUsers.Clear();
		_spawnItemsBuffer = null;
		_isServer = Network.isServer;
	}

	/// <summary>
	/// While suspended, Invalidate returns early unless forced. A batch of changes is then synced
	/// once, by ResumeSync.
	/// </summary>
	public void SuspendSync()
	{
		SyncSuspended = true;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	public void ResumeSync()
	{
		SyncSuspended = false;
		Invalidate();
	}

	/// <summary>
	/// I want to save the inventory on the server for the current level to the local client for reinitialization on the next level
	/// </summary>
	[uLink.RPC]
	public void SaveSpawnItems(NetworkMessageInfo info)
	{
		//Don't respect this from clients
		if (!Singleton<GameManager>.Instance.GetIdentity(info.sender).IsAdmin) return;

		// This uses the same layout as the sync stream, so GiveStartingLoot can replay it with
		// ReadItemsFromStream.
		BitStream stream = new BitStream(false);
		WriteItemsToStream(stream);
		_spawnItemsBuffer = stream._data;
	}
	
	//Gives all items inside an inventory to the specified storage
	public void GiveAllTo(Assets.Scripts.Core.IStorable storable)
	{
		// This walks the whole array, not just Capacity. Slots are cleared without calling
		// Invalidate, so the caller must invalidate to sync.
		for(int i = 0; i < Items.Length; i++)
		{
			ItemInstance item = GetSlot( i );
			if(item != null)
			{
				if(!storable.GiveItemServer(item))
				{
					GlobalItemManager.SpawnWorldItem(item, storable);
				}
				Items[i] = null;
			}
		}
	}

	private void OnStartTouch(WorldItemInteractServer player)
	{
		// SyncItems only reaches interacting users when ProxiesRequireSync is set, so a new user
		// gets the full contents here.
		if(ProxiesRequireSync)
		{
			SyncPlayer(player.Owner);
			_cleanUsers.Add(player);
		}
	}

	public void GiveStartingLoot()
	{
		// Loot is created only on the server. Clients receive it through the item sync.
		if(!Network.isServer)
			return;

		// A saved snapshot takes precedence over both StartingLoot and the loot config.
		if(_spawnItemsBuffer != null)
		{
			BitStream stream = new BitStream(_spawnItemsBuffer, false);
			ReadItemsFromStream(stream);
			Invalidate();
		}
		else
		{
			for(int i = 0; i < StartingLoot.Length; i++)
			{
				IItem item = Singleton<GlobalItemManager>.Instance.GetItem((int)StartingLoot[i]);
				// Each StartingLoot entry becomes one full stack of its MaxStackSize.
				GiveItemServer(new ItemInstance(item, item.MaxStackSize));
			}
			
			List<ItemInstance> lootedItems = LootCalculator.Instance.RollConfig( StartingItemLootConfig );
			foreach(var loot in lootedItems)
			{
				// Rolled loot may be placed into read-only slots.
				GiveItemServer(loot, 0, System.Int32.MaxValue, true);
			}
		}
	}

	public bool IsReadOnly(int slotNumber)
	{
		// ReadOnlySlots must be assigned before any give or check runs.
		for(int i = 0; i < ReadOnlySlots.Length; i++)
		{
			if(ReadOnlySlots[i] == slotNumber)
				return true;
		}
		return false;
	}

	//Sets all the items in the caches to null
	private void ClearItems()
	{
		// This clears the full array, including slots beyond Capacity. Only clients return
		// instances to the pool.
		for(int i = 0; i < MAX_ITEMS; i++)
		{
			if(Items[i] != null)
			{
				if(Network.isClient)
					Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit<ItemInstance>(Items[i]);
				Items[i] = null;
			}
		}
	}

	/// <summary>
	/// Clients stop ticking on their first tick with items. Only the server applies item effects,
	/// with tickSizes as the elapsed time.
	/// </summary>
	public override float SlowUpdate( float tickSizes )
	{
		if(!_hasItem)
			return 0;
		
		if(_isServer)
		{
			for(int i = 0; i <= Capacity; i++)
			{
				ItemInstance iteminstance = GetSlot(i);
				//stackSize == 0 reserved for empty slot but keeping resership
				if(iteminstance != null)
					iteminstance.ApplyEffectTick(this, tickSizes);
			}
		}
		else
		{
			StopSlowUpdate();
		}

		return 10;
	}

	private void SyncOwner()
	{
		if (SyncSuspended) return;
		// If the requesting user owns the object, then nothing needs to be sent back
		if (networkView.isMine) return;
	}

	/// <summary>
	/// This is server only. If the server owns the view and proxies need no sync, nothing is sent.
	/// If a player owns the view, only that owner is sent data. Otherwise every interacting user
	/// gets a copy.
	/// </summary>
	protected void SyncItems()
	{
		if (SyncSuspended) return;

		//To the last user able to access it. I cannot sync object ownership each server tick.
		if(!Network.isServer)
			throw new Exception("Can't sync items from client to server");

		bool syncOwner = networkView.isMine;
		if( !ProxiesRequireSync && syncOwner ) return;

		if(!syncOwner)
		{
			SyncPlayer(networkView.owner);
		}
		else
		{
			// This needs a usable device whenever ProxiesRequireSync is set on a server-owned
			// view.
			foreach(WorldItemInteractServer user in _usableBase.GetCurrentlyInteracting())
			{
				if(user != null)
				{
					SyncPlayer(user.Owner);
				}
			}
		}
	}
	
	protected void SyncPlayer( NetworkPlayer player )
	{
		BitStreamPooled stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();

		WriteItemsToStream( stream.Stream ); //Send full data. Could do checksums, but what about contended resources?
		RPCS( "RPCSyncItems", player, true, stream );
	}

	//This is bad practice. No, I'm lazy
	public void WriteItemsToStream(BitStream stream)
	{
		// Layout is UInt16 capacity, Int32 item count, then an Int16 slot and item per occupied
		// slot. For example, capacity 50 with items in slots 3 and 7 writes 50, 2, 3, item, 7,
		// item. The count and loop both go through GetSlot, so zero-size stacks are left out of
		// both.
		stream.WriteUInt16( (ushort) Capacity );
		stream.Write( GetItemCount() );
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance iteminst = GetSlot( i );
			if(iteminst != null)
			{
				stream.WriteInt16( (short)i );
				ItemSerializer.WriteItemInstance( stream, iteminst );
			}
		}
	}

	private int GetItemCount()
	{
		int count = 0;
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance iteminstance = GetSlot(i);
			if(iteminstance != null)
				count++;
		}
		return count;
	}

	[uLink.RPC]
	public void RPCSyncItems( BitStream stream, NetworkMessageInfo info )
	{
		// The server is the source of item state, so it ignores incoming syncs.
		if ( Network.isServer )
			return;
		ReadItemsFromStream( stream );
		Invalidate();
	}

	public void ReadItemsFromStream( BitStream stream )
	{
		// Reads must mirror WriteItemsToStream's order exactly. Slot numbers index Items directly,
		// so they must be below MAX_ITEMS.
		Capacity = stream.ReadUInt16();
		int itemCount = stream.ReadInt32();
		//Git over existance Unity
		//Perhaps the cache array will break this
		ClearItems();

		for(int i = 0; i < itemCount; i++ )
		{
			short slotNumber = stream.ReadInt16();
			Items[slotNumber] = ItemSerializer.ReadItemInstance( stream );
		}
	}

	public NetworkViewID NetworkViewId { get { return networkView.viewID; } }

	/// <param name='newItem'>
	/// New item.
	/// </param>
	/// <param name='minSlot'>
	/// Min slot.
	/// </param>
	/// <param name='maxSlot'>
	/// Max slot.
	/// </param>
	public bool GiveItemServer(ItemInstance newItem, int minSlot = 0, int maxSlot = int.MaxValue, bool canFillReadonly = false)
	{
		// A null item or definition counts as stored and returns true. On false, newItem may
		// already have been partly merged into existing stacks, so its StackSize can be lower than
		// on entry.
		if(!Network.isServer)
			throw new Exception("Can't give items from client to server");

		if(newItem == null)
		{
			UnityEngine.Debug.Log("Item Null");
			return true;
		}
		if(newItem.Item == null)
		{
			UnityEngine.Debug.Log("Item Def Null");
			return true;
		}

		//Attempt to stack up existing items first
		if(!newItem.Item.IsUnique())
		{
			for(int i = 0; i < Capacity; i++)
			{
				ItemInstance stackInstance = GetSlot(i);
				if(stackInstance != null)
				{
					if(i < minSlot || i > maxSlot)
						continue;


					if(stackInstance.StacksWith(newItem))
					{
						int oldStackSize = newItem.StackSize;
						newItem = stackInstance.AddToStack(newItem);
						// For example, 10 offered with 4 left over means 6 were added.
						int actualNewItems = newItem == null ? oldStackSize : oldStackSize - newItem.StackSize;

						// Pickup alerts go only to player-owned inventories, never to server-owned
						// ones.
						if( networkView.owner != NetworkPlayer.server && actualNewItems != 0 )
						{
							Singleton<AlertManager>.Instance.ItemReceivedServer(stackInstance.Item, actualNewItems, networkView.owner);
						}

						if(newItem == null)
						{
							Invalidate();
							return true;
						}
					}
				}
			}
		}

		//Fall back to a fresh slot in case we didn't fit a full stack one way or the other
		for(int i = minSlot; i <= Math.Min(Capacity - 1, maxSlot); i++)
		{
			ESlotType slotType;
			bool exists = SlotRestrictions.TryGetValue(i, out slotType);
			if(exists)
			{
				var itemSlotType = newItem.Item.GetSlotType();
				if(slotType != itemSlotType)
				{
					continue;
				}
				
			}
			
			if(!canFillReadonly && IsReadOnly(i))
				continue;
			//We check the owner to prevent default backpacks and items having issues
			//Do so because rules for players are different to anything else
			if(minSlot == 0 && SlotRestrictions.ContainsKey(i) && !networkView.isMine) continue;

			if(Items[i] == null)
			{
				if( networkView.owner != NetworkPlayer.server )
				{
					Singleton<AlertManager>.Instance.ItemReceivedServer(newItem.Item, newItem.StackSize, networkView.owner);
				}
				
				// The instance itself is stored, so the caller must not keep using it.
				Items[i] = newItem;
				Invalidate();
				return true;	
			}
		}

		//Notify of failure to store
		Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Storage Full",networkView.owner);
		return false;

	}

	/// <summary>
	/// Invoked when an item is taken from/added to this inventory
	/// The inventory will also destroy itself if empty
	/// </summary>
	public void Invalidate(bool force = false)
	{
		// Forced calls, used by item effect ticks, bypass suspension. Stacks at or below zero
		// within Capacity are removed here, and _hasItem is recomputed for SlowUpdate.
		if(SyncSuspended && !force)
		{
			return;
		}
		
		_hasItem = false;
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance iteminstance = Items[i];
			if(iteminstance != null && iteminstance.StackSize <= 0)
				Items[i] = null;
			else if(iteminstance != null)
			{
				_hasItem = true;
			}
		}
		
		// Listeners run before any destroy or sync.
		if(Invalidated != null)
			Invalidated(this, null);
		
		if(Network.isServer)
		{
			//Regular inventories cease to exist if they are flaged as such and totally empty
			if(!_hasItem && DestroyOnEmpty)
				Singleton<NetworkManager>.Instance.NetDestroy(networkView);
			else
				SyncItems();
		}
	}

	/// <summary>
	/// 
	/// </summary>
	/// <returns>
	/// Weather item could go in specified slot number. Includes an empty array when the entire array
	/// is constrained with specificy typeslots
	/// </returns>
	/// <param name='item'>
	/// If set to <c>true</c> item.
	/// </param>
	/// <param name='slotNumber'>
	/// If set to <c>true</c> slot number.
	/// </param>
	public virtual bool CanStoreInSlot(ItemInstance item, int slotNumber)
	{
		// Null stands for an empty slot, which every slot accepts. This lets swaps move an empty
		// slot anywhere.
		if(item == null)
			return true;
		ESlotType valueRestrict;
		bool exists = SlotRestrictions.TryGetValue(slotNumber, out valueRestrict);
		if(exists)
		{
			return item.Item.GetSlotType() == valueRestrict;
		}
		else
		{
			return true;
		}
	}

	public ItemInstance GetSlot(int slotNumber)
	{
		// A stack size of zero or below reads as empty even if the instance is still in the array.
		ItemInstance var = Items[slotNumber];
		
		if(var != null)
		{
			if(var.StackSize <= 0)
				return null;
			return var;
		}
		
		return null;
	}

	public void DropSlot( int slotNumber, Vector3 fromPosition, Vector3 direction )
	{
		// A client forwards the request and still invalidates locally. The server spawns the item
		// 1 up and half the direction ahead, moving at (direction + 0.2 up) * 8. For example,
		// direction (1,0,0) gives offset (0.5,1,0) and velocity (8,1.6,0).
		if(Network.isClient)
		{
			RPC("RPCDropSlot", RPCMode.Server, (ushort)slotNumber, fromPosition, direction);
		}
		else
		{
			ITrackedObject trackedObj = gameObject.GetComponentByInterface<ITrackedObject>();
			GlobalItemManager.SpawnWorldItem(Items[slotNumber], fromPosition + new Vector3(0,1,0) + direction / 2, (direction + new Vector3(0,0.2f,0)) * 8, trackedObj);
			Items[slotNumber] = null;
		}
		Invalidate();
	}
	
	//What if a player building constraint changes. Perhaps the remote server desyncs
	//This call does not change that
	[uLink.RPC]
	public void RPCDropSlot(BitStream stream, NetworkMessageInfo info)
	{
		// Authority is checked before the stream is read. The read order must match DropSlot's RPC
		// arguments: ushort slot, position, direction.
		if( !HasAuthority( info.sender ) )
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed. 18");
			return;
		}
		ushort slotNumber = stream.ReadUInt16();
		if(slotNumber >= Capacity || slotNumber >= Items.Length)
		{
			UnityEngine.Debug.Log("Client trying to drop slot out of range: " + slotNumber);
			return;
		}
		DropSlot(slotNumber, stream.ReadVector3(), stream.ReadVector3());
	}

	[uLink.RPC]
	public void RPCSplitSlot(BitStream stream, NetworkMessageInfo info)
	{
		if( !HasAuthority( info.sender ) )
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed. 14");
			return;
		}
		ushort slotNumber = stream.ReadUInt16();
		if(slotNumber >= Capacity || slotNumber >= Items.Length)
		{
			UnityEngine.Debug.Log("Client trying to split slot out of range: " + slotNumber);
			return;
		}
		SplitSlot(slotNumber);
	}
	
	/// <summary>
	/// Clients split locally first, then ask the server to repeat it. A stack needs at least 2
	/// items to split.
	/// </summary>
	public void SplitSlot(int slotNumber)
	{
		int emptySlot = 0;
		ItemInstance item = GetSlot(slotNumber);
		if(item == null || item.StackSize <= 1)
			return;
		
		emptySlot = FindFreeSlot(slotNumber);
		if(emptySlot == -1)
		{
			return;
		}
		// The new half lands in the nearest unrestricted empty slot.
		Items[emptySlot] = item.SplitStack();
		Invalidate();
		
		if(Network.isClient)
		{
			RPC("RPCSplitSlot", RPCMode.Server, (ushort)slotNumber);
		}
	}
	
	/// <summary>
	/// The source slot itself is never returned. The search checks the slot above, then the slot
	/// below, at growing distances. For example, from slot 5 it checks 6, 4, 7, 3 and so on. It
	/// returns -1 once both sides run out of range.
	/// </summary>
	private int FindFreeSlot( int nearSlot = 0)
	{
		int offset = 1;
		bool upper = false;
		
		while(!(nearSlot + offset >= Capacity && nearSlot - offset < 0))
		{
			if(nearSlot + offset < Capacity && Items[nearSlot + offset] == null && !SlotRestrictions.ContainsKey(nearSlot + offset))
			{
				upper = true;
				break;
			}
			else if(nearSlot - offset >= 0 && Items[nearSlot - offset] == null && !SlotRestrictions.ContainsKey(nearSlot - offset))
			{
				upper = false;
				break;
			}
			
			offset++;
		}
		
		bool outOfBounds = nearSlot + offset >= Capacity && nearSlot - offset < 0;
		return (outOfBounds) ? -1 : ((upper) ? nearSlot + offset: nearSlot - offset);
	}

	//Called when a player wishes to interact with the inventory.
	//Players are the only interfaces that are able to access
	//multiple inventories at the same time. Tight coupling required
	public bool HasAuthority( NetworkPlayer player )
	{
		// The sender must have a player entity with PlayerStatManager. Dead players are refused
		// even for inventories they own. Owners are allowed, and anyone else goes through the
		// usable device.
		GameObject entity = GameManager.GetPlayerEntity(player);
		PlayerStatManager stats = entity.GetComponent<PlayerStatManager>();
		//Dead bodies don't have access to things
		if(stats.Dead)
			return false;
		//Player owns inventory like in backpack
		if(networkView.owner == player)
			return true;
		//Inventory is allowed for player
		if(_usableBase == null)
		{
			UnityEngine.Debug.LogError("User trying to get permissions on storage without usable");
			return false;
		}

		return _usableBase.IsAllowed( stats.InteractServer );
	}

	public int GetInventoryStartingSlot()
	{
		return _startingFreeSlots;
	}

	public Pathfinding.Int2 AutomoveRestriction{ get; set; }

	public int GetDefaultCapacity()
	{
		return DefaultCapacity;
	}

	[uLink.RPC]
	public void RPCMoveItem(BitStream stream, NetworkMessageInfo info)
	{
		// The read order matches MoveItem's client write: view ID, local target slot, remote
		// source slot.
		if( !HasAuthority( info.sender ) )
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed. 15");
			return;
		}
		
		NetworkViewID otherStorableId = stream.ReadNetworkViewID();
		int localTargetSlot = stream.ReadInt32();
		int remoteSourceSlot = stream.ReadInt32();

		//Get other IStorable
		NetworkView view = NetworkView.Find(otherStorableId);
		if(view == null)
		{
			UnityEngine.Debug.Log("Client trying to move item in unknown storage: " + otherStorableId);
			return;
		}
		
		Assets.Scripts.Core.IStorable other = view.gameObject.GetComponentByInterface<Assets.Scripts.Core.IStorable>();
		if(other == null)
		{
			UnityEngine.Debug.Log("Client trying to move item gameobject that has no storage: " + otherStorableId);
			return;
		}
		
		//Local authortiy logic will go here
		if(!this.HasAuthority(info.sender) || !other.HasAuthority(info.sender))
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed");
			return;
		}

		if(localTargetSlot < 0 || localTargetSlot >= Capacity || localTargetSlot >= Items.Length ||
		   remoteSourceSlot < 0 || remoteSourceSlot >= other.Capacity || remoteSourceSlot >= other.Items.Length)
		{
			UnityEngine.Debug.Log("Client trying to move item with slot out of range");
			return;
		}
		MoveItem(other, localTargetSlot, remoteSourceSlot);
	}

	//Outputs an item towards another storage device
	public void MoveItem(Assets.Scripts.Core.IStorable otherStorable, int localTargetSlot, int remoteSourceSlot)
	{
		// Only the server changes data. Clients just send the request and wait for the sync.
		if(object.ReferenceEquals( otherStorable, this ) && localTargetSlot == remoteSourceSlot) return;
		//What if other is a ground item? - fixed
		if(Network.isServer)
		{
			ItemInstance fromSlot = otherStorable.Items[remoteSourceSlot];
			if(fromSlot == null) return;
			//output and target are the same, but slot numbers are different
			ItemInstance toSlot = Items[localTargetSlot];

			//If the destination slot is occupied with an item that the source can't store, block the action
			if(IsValidSlot(localTargetSlot, fromSlot.Item.GetSlotType())) return;

			// If the target stack fills up, the leftover stays in the source slot with its reduced
			// count.
			if(!fromSlot.Item.IsUnique() && toSlot != null && !toSlot.Item.IsUnique() && fromSlot.StacksWith(toSlot))
			{
				fromSlot = toSlot.AddToStack(fromSlot);
				if(fromSlot == null)
				{
					otherStorable.Items[remoteSourceSlot] = null;
				}
			}
			else
			{
				//Both are slots. Swap item instances
				if(!otherStorable.CanStoreInSlot(Items[localTargetSlot], remoteSourceSlot)) return;
				Items[localTargetSlot] = fromSlot;	
				otherStorable.Items[remoteSourceSlot] = toSlot;
			}

			//Only modifies local data
			if(!object.ReferenceEquals( otherStorable, this ))
				otherStorable.Invalidate();
			Invalidate();
		}

		if(!Network.isServer)
		{
			BitStreamPooled bitstream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
			
			bitstream.Stream.Write(otherStorable.NetworkViewId);
			bitstream.Stream.Write(localTargetSlot);
			bitstream.Stream.Write(remoteSourceSlot);
			RPCS("RPCMoveItem", RPCMode.Server, true, bitstream);
		}
	}

	/// <summary>
	/// This is a client-side request only. The write order matches the reads in RPCAutoMoveItem.
	/// </summary>
	public void AutoMoveItem(Assets.Scripts.Core.IStorable inventory, int slotNumber, int minSlot, int maxSlot)
	{
		BitStreamPooled bitstream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
		
		bitstream.Stream.Write(inventory.NetworkViewId);
		bitstream.Stream.Write(slotNumber);
		bitstream.Stream.Write(minSlot);
		bitstream.Stream.Write(maxSlot);
		RPCS("RPCAutoMoveItem", RPCMode.Server, true, bitstream);
	}

	//Count only those that are available to the user
	public ItemInstance FindItem(int itemId, int stackSize)
	{
		// This removes up to stackSize across matching stacks and returns them as one new
		// instance, or null if none match. It takes items even when the total falls short, so
		// check HasItem first. For example, a request for 5 from stacks of 3 and 4 empties the
		// first, leaves 2 in the second, and returns 5.
		int remainingSize = stackSize;
		ItemInstance result = null;
		
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance stack = GetSlot(i);
			if(stack != null && stack.Item.ItemId == itemId)
			{
				int amount = stack.ReduceStackSize(remainingSize);
				remainingSize -= amount;
				// Passing a negative amount to ReduceStackSize grows the stack: Min(-3, size) is
				// -3, so the size rises by 3.
				if(result == null)
					result = new ItemInstance(stack.Item, amount);
				else
					result.ReduceStackSize(-amount);
			}
			if(remainingSize <= 0)
				break;
		}
		// This clears the slots emptied above.
		Invalidate();
		return result;
	}

	public int CountItem(int itemId)
	{
		int count = 0;
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance stack = GetSlot(i);
			if(stack != null && stack.Item.ItemId == itemId)
			{
				count += stack.StackSize;
			}
		}
		return count;
	}

	/// <summary>
	/// This only counts. Nothing is removed.
	/// </summary>
	public bool HasItem(int itemId, int stackSize)
	{
		int size = stackSize;
		for(int i = 0; i < Capacity; i++)
		{
			ItemInstance stack = GetSlot(i);
			if(stack != null && stack.Item.ItemId == itemId)
			{
				size -= stack.StackSize;
				if(size <= 0)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	public EntityStats GetEntityStats()
	{
		return _stats;
	}

	[uLink.RPC]
	public void RPCAutoMoveItem(BitStream stream, NetworkMessageInfo info )
	{
		if( !HasAuthority( info.sender ) )
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed. 15");
			return;
		}

		NetworkViewID otherStorableId = stream.ReadNetworkViewID();
		int slotNumber = stream.ReadInt32();
		int minSlot = stream.ReadInt32();
		int maxSlot = stream.ReadInt32();

		NetworkView view = Singleton<NetworkManager>.Instance.FindView(otherStorableId);
		if(view == null)
		{
			UnityEngine.Debug.Log("Client trying to move item in unknown storage: " + otherStorableId);
			return;
		}
		Assets.Scripts.Core.IStorable other = view.gameObject.GetComponentByInterface<Assets.Scripts.Core.IStorable>();
		if(other == null)
		{
			UnityEngine.Debug.Log("Client trying to move item gameobject that has no storage: " + otherStorableId);
			return;
		}

		//Local authortiy logic will go here
		if(!HasAuthority(info.sender) || !other.HasAuthority(info.sender))
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed");
			return;
		}

		// maxSlot is not checked here because GiveItemServer clamps it to Capacity - 1.
		if(slotNumber < 0 || slotNumber >= other.Capacity || slotNumber >= other.Items.Length || minSlot < 0)
		{
			UnityEngine.Debug.Log("Client trying to automove item with slot out of range");
			return;
		}

		ItemInstance item = other.GetSlot(slotNumber);
		if(item == null)
		{
			UnityEngine.Debug.Log("Automove Source item not found");
			return;
		}
		// The source slot is cleared before giving, so the item is never in two places. Whatever
		// remains after a failed give returns to the source, possibly in another slot.
		ItemInstance original = other.Items[slotNumber];
		other.Items[slotNumber] = null;
		other.Invalidate();
		
		if(!GiveItemServer(item, minSlot, maxSlot))
		{
			other.GiveItemServer(original);
		}
	}

	
	private bool IsValidSlot(int localTargetSlot, ESlotType remoteItem)
	{
		if(SlotRestrictions.ContainsKey(localTargetSlot) && remoteItem != SlotRestrictions[localTargetSlot])
		{
			return true;
		}
		return false;
	}

	//Returns a reference to any newly created storage that contains
	//items that were dropped
	public Assets.Scripts.Core.IStorable DropSlots (int startSlot, int endSlot = -1)
	{
		if(!Network.isServer)
		{
			UnityEngine.Debug.LogError("Don't call on client");
		}

		// An endSlot past Capacity, or a negative one, means the last slot.
		if(endSlot >= Capacity)
		{
			UnityEngine.Debug.LogError("Attempting to drop more slots than there are in the inventory!");
			endSlot = (int)Capacity - 1;
		}

		if(endSlot < 0)
			endSlot = (int)Capacity - 1;

		//We already know the number of items so we
		//don't have to waste time
		//Arguments = slotpos, backpack size, real hit
		int dropCount = GetDropCount(startSlot, endSlot);
		// Returns null when nothing drops, so callers must handle null.
		if(dropCount == 0)
			return null;

		SuspendSync();

		Assets.Scripts.Core.IStorable droppedStorable = CreateDropCache();
		// The cache gets one slot per dropped item.
		droppedStorable.Capacity = dropCount;
		
		// This starts at 0 because flagged items drop from any slot. With startSlot 10, a flagged
		// item in slot 3 drops, while an unflagged one stays unless the loot mode is Everything.
		for(int i = 0; i <= endSlot; i++)
		{
			var item = GetSlot(i);
			if(item == null) continue;
			//Always drop flagged items no matter what index in the backpack they are.
			
			//Drop anything lower in the array that the cutoff point in normal backpack drops
			//Including player items closer to the front of the players backpack
			if(item.Item.WillDropOnDeath || i >= startSlot || Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode == EServerPlayerLootMode.Everything)
			{
				droppedStorable.GiveItemServer(Items[i]);
				Items[i] = null;
			}
		}
		
		ResumeSync();
		return droppedStorable;
	}

	//This function leaks physics resources. Don't use
	public void DropSlotsWithRandomDrops(int startSlot, int endSlot, int randomDropCount)
	{
		//First drop the normal items
		Assets.Scripts.Core.IStorable droppedStorable = DropSlots(startSlot, endSlot);
		if(randomDropCount == 0)
			return;
		
		//Then add in a number of random items
		//Each item must be unique for building purposes
		List<int> indexArray = new List<int>();
		// Empty and repeated indices are skipped, so fewer than randomDropCount items may be
		// picked.
		for(int i = 0; i < randomDropCount; i++)
		{
			int index = UnityEngine.Random.Range(0, startSlot-1);
			var item = GetSlot(index);
			if(item == null) continue;
			
			if(indexArray.Contains(index))
				continue;
			
			indexArray.Add(index);
		}
		
		if(indexArray.Count == 0)
			return;
		
		SuspendSync();
		if(droppedStorable == null)
		{
			droppedStorable = CreateDropCache();
			droppedStorable.Capacity = indexArray.Count;
		}
		else
		{
			// The existing cache is grown by the number of extra picks.
			droppedStorable.Capacity += indexArray.Count;
		}
		
		for(int i = 0; i < indexArray.Count; i++)
		{
			int index = indexArray[i];
			var item = GetSlot(index);
			if(item == null) continue;
			droppedStorable.GiveItemServer(Items[index]);
			Items[index] = null;
		}
		
		ResumeSync();
	}
	
	//Get amount of items that will be dropped
	private int GetDropCount(int startSlot, int endSlot)
	{
		EServerPlayerLootMode gameMode = Singleton<GameManager>.Instance.ServerConfig.PlayerLootMode;
		int dropCount = 0;
		for(int i = 0; i <= endSlot; i++)
		{
			var item = GetSlot(i);
			if(item == null) continue;
			
			if(item.Item.WillDropOnDeath || i >= startSlot || gameMode == EServerPlayerLootMode.Everything)
			{
				dropCount++;
			}
				
		}
		return dropCount;
	}
	
	/// <summary>
	/// The spawned prefab must carry both a Rigidbody and an Inventory.
	/// </summary>
	private Assets.Scripts.Core.IStorable CreateDropCache()
	{
		//Drop everything before the armour starts
		//For some reason, the serializer doesn't like default reliability
		//me thinks its my code
		//I have kept thought this possible defect in mind for the inventory code
		GameObject backpack = Singleton<NetworkManager>.Instance.NetInstantiate("WorldItemCache", transform.position, Quaternion.identity, GameManager.GetSceneTime());
		
		//Npc spawning retains state of when x the spawner happened
		//32 frames ago and the rigidbody has an accumilated force
		backpack.GetComponent<Rigidbody>().position = transform.position;
		backpack.GetComponent<Rigidbody>().velocity = Vector3.zero;
		
		return backpack.GetComponent<Inventory>();
	}

	public void DropAll()
	{
		if(Network.isClient)
		{
			RPC("RPCDropAll", RPCMode.Server);
		}
		else
		{
			// An empty inventory returns early, so no empty cache is spawned.
			bool isEmpty = true;
			for(int i = 0; i < Capacity; i++)
			{
				ItemInstance item = GetSlot(i);
				if(item != null)
				{
					isEmpty = false;
					break;
				}
			}
			if(isEmpty)
				return;
			
			SuspendSync();
			//Drop everything before the armour starts
			//For some reason, the serializer doesn't like default reliability
			//me thinks its my code
			//I have kept thought this possible defect in mind for the inventory code
			GameObject backpack = Singleton<NetworkManager>.Instance.NetInstantiate("WorldItemCache", transform.position, Quaternion.identity, GameManager.GetSceneTime());
			Inventory backpackInventory = backpack.GetComponent<Inventory>();
			
			//Npc spawning retains state of when x the spawner happened
			//32 frames ago and the rigidbody has an accumilated force
			backpack.GetComponent<Rigidbody>().position = transform.position;
			backpack.GetComponent<Rigidbody>().velocity = Vector3.zero;

			// The cache matches this capacity, so every occupied slot fits.
			backpackInventory.Capacity = Capacity;
			
			for(int i = 0; i < Capacity; i++)
			{
				ItemInstance item = GetSlot(i);
				if(item != null)
				{
					backpackInventory.GiveItemServer(Items[i]);
					Items[i] = null;
				}
			}
			ResumeSync();
		}
	}

	[uLink.RPC]
	public void RPCDropAll(BitStream stream, NetworkMessageInfo info)
	{
		if( !HasAuthority( info.sender ) )
		{
			UnityEngine.Debug.Log("Client trying to do something its not allowed. 135");
			return;
		}
		DropAll();
	}

	public void ChangeCapacity(int newCapacity)
	{
		SuspendSync();
		
		// writeBuffer is the same array as Items, so clearing it here clears this inventory.
		ItemInstance[] writeBuffer = Items;
		int oldCapacity = Capacity;
		
		//Disabling this call is probably not a good idea, but there would
		Capacity = newCapacity;
		
		for(int i = newCapacity; i < oldCapacity; i++)
		{
			if(writeBuffer[i] == null) continue;
			//Give the items from now defunct slots to the player
			if(!GiveItemServer(writeBuffer[i]))
			{
				GlobalItemManager.SpawnWorldItem(writeBuffer[i], this);
			}
			writeBuffer[i] = null;
		}
		
		// Clients apply the new capacity through ChangeStoreCapacity. The server ignores that
		// call.
		RPC("ChangeStoreCapacity", RPCMode.Others, newCapacity);
		ResumeSync();
	}
	
	//Due to some ordering issues this function must be virtual
	[uLink.RPC]
	public virtual void ChangeStoreCapacity(int newCapacity)
	{
		if(Network.isServer)
			return;
		
		//Disabling this call is probably not a good idea, but there would
		Capacity = newCapacity;
		Invalidate();
	}

	/// <summary>
	/// Writes the bit stream. Method called by network serializer where the sender is trusted
	/// If the sender needs to be untrustworthy, such as from a client, then this method must be deprecated
	/// in favour of an RPC implementing one of the overrides
	/// </summary>
	/// <param name="stream">Bit stream object containing already serialized objects</param>
	public void Serialize(BitStream stream)
	{
		// This uses the same layout as the RPC sync.
		WriteItemsToStream(stream);
	}
	
	/// <summary>
	/// Dis the serialize. Method called by network serialiser where the sender is trusted
	/// </summary>
	/// <param name="stream">Bit stream object containing already deserialized objects</param>
	public void DeSerialize(BitStream stream)
	{
		ReadItemsFromStream(stream);
		Invalidate();
	}
}
