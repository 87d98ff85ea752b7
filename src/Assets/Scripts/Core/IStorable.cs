using System;
using System.Runtime.InteropServices;
using Assets.Scripts.Core;
using Pathfinding;
using uLink;
using UnityEngine;

/// <summary>
/// Declared in the global namespace, so IStorable resolves here through the using directive for
/// Assets.Scripts.Core.
/// </summary>
public delegate void InvalidatedEventHandler(IStorable sender, EventArgs e);

namespace Assets.Scripts.Core
{
    /// <summary>
    /// Interface for a class that can hold other classes that implement IItem. This 
    /// interface encompasses both inventory controllers and storage containers.
    /// </summary>
    /// <remarks>
    /// As a side note, storage containers are not network synchronized by default, as 
    /// instead the item that the storage containers are being sent to hold is being 
    /// synchronized. Having an implmentation being reliably synchronized may be added
    /// in later on.
    /// </remarks>
    /// <seealso cref="IItem"/>
    public interface IStorable
    {
        /// <summary>
        /// Marked obsolete without the error flag, so any use compiles with a warning only.
        /// </summary>
        [Obsolete("No replacement")]
        event InvalidatedEventHandler Invalidated;

        /// <summary>
        /// Obsolete in the same way as the event above, so uses compile with a warning.
        /// </summary>
        [Obsolete("No replacement")]
        NetworkViewID NetworkViewId { get; }

        /// <summary>
        /// Fills the slots with items, recursively searching the tree of objects in this inventory handler. Throws exception if there is no item container at the given slot.
        /// </summary>
        /// <param name="item">The item to add.</param>
        /// <param name="minSlot">The first valid slot to start looking for an open slot.</param>
        /// <param name="maxSlot">The last valid slot to stop looking for an open slot.</param>
        /// <param name="canFillReadonlySlots">Can this operation take slots, like equipment, that can't be removed again?</param>
        bool GiveItemServer(ItemInstance item, int minSlot = 0, int maxSlot = int.MaxValue, bool canFillReadonlySlots = false);

        /// <summary>
        /// The number of items, slots, that this inventory holder can hold.
        /// </summary>
        /// <remarks>
        /// Changing this value causes the inventory to be reinitalized 
        /// to be the new assigned size.
        /// </remarks>
        int Capacity { get; set; }

        /// <summary>
        /// An array containing all items in this store.
        /// </summary>
        [Obsolete("Operations made to these items are not 100% synchronized")]
        ItemInstance[] Items { get; set; }

        /// <summary>
        /// Forces an update of both the client and server to ensure the system is in sync. Expensive operation, but no more than a reinitialize call
        /// </summary>
        /// <param name="force">If true, will set the Inventory's invalidated flag to true and chain to 
        /// its underlying pieces of equipment such that they will be invalidated as well.</param>
        void Invalidate(bool force = false);

        /// <summary>
        /// Gets an item stored at a slot. Throws expection if the slot is out of range.
        /// </summary>
        /// <param name="slotNumber">The slot number to get the item at.</param>
        /// <returns>A reference to the item instance container at this slot.</returns>
        ItemInstance GetSlot(int slotNumber);

        /// <summary>
        /// Drops an item in one clump to the world at a given position and a given direction.
        /// </summary>
        /// <param name="slotNumber">The slot to drop from</param>
        /// <param name="fromPosition">The position to drop the item at.</param>
        /// <param name="direction">The direction to drop the item in (without rotation)</param>
        /// <remarks>
        /// Might need a check to see if one dropping the item can reach it, so as
        /// to prevent using the double-ended slot i.e. fetching a pick with a lift
        /// truck (crane shovel combo) on Kardia and then dragging it to the world.
        /// This is complication is required because dropping the item "extends" 
        /// the slot you are attempting to drop from. In theory, two people could be
        /// fighting over a slot and still have that issue exist. Unfortunate. 
        /// </remarks>
        void DropSlot(int slotNumber, Vector3 fromPosition, Vector3 direction);

        /// <summary>
        /// Attempts to split a stack.
        /// </summary>
        /// <param name="slotNumber">The slot to attempt to split</param>
        /// <remarks>
        /// A side effect of the way this operation works prevents it from being used over the network...
        /// </remarks>
        /// <exception cref="ItemInstance.CannotSplitStack">
        /// Throws when there is not enough room in the entire container to complete the split.
        /// </exception>
        void SplitSlot(int slotNumber);

        /// <summary>
        /// Moves an item around inside one IStorable object to another one, effient (maybe), and by itself.
        /// </summary>
        /// <param name="sourceStorable">The storable object to take items from</param>
        /// <param name="localTargetSlot">The slot in this object to place the items</param>
        /// <param name="remoteSourceSlot">The slot in the other object to take items from</param>
        /// <remarks>
        /// This is like a two way methods, in the server it slaves the alter command to a
        /// SendReliableMessageFromClient, so be sure to call this on the client. Not sure what 
        /// will happen on the server call.
        /// </remarks>
        void MoveItem(IStorable otherStorable, int localTargetSlot, int remoteSourceSlot);

        /// <summary>
        /// Automatically moves an item from one set of storage to another.
        /// </summary>
        /// <param name="storage">The storage object to automatically move the items to and from</param>
        /// <param name="slotNumber">The slot in this object to take items from</param>
        /// <param name="minSlot">The minimum possible slot to attempt to move the items to</param>
        /// <param name="maxSlot">The maximum possible slot to attempt to move the items to</param>
        /// <remarks>
        /// This method can only be run from the client, the server does not support it
        /// </remarks>
        void AutoMoveItem(IStorable inventory, int slotNumber, int minSlot, int maxSlot);

        /// <summary>
        /// Finds an item with that item id and stack size then returns an index to it.
        /// </summary>
        /// <param name="itemId">The item id of the item instance to look for.</param>
        /// <param name="stackSize">The stack size to look for.</param>
        /// <returns>The first index containing the item instance.</returns>
        [Obsolete("This should not need to be called externally, only used internally as a utility function. Slots should be known in combination with typelist handling in general")]
        ItemInstance FindItem(int itemId, int stackSize);

        /// <summary>
        /// Checks to see if the storable container has a particular item with the pattern.
        /// </summary>
        /// <param name="itemId">The item id to look for.</param>
        /// <param name="stackSize">The stack size to look for.</param>
        /// <returns>True if the item id and total stack size lies anywhere in this container including children, false otherwise.</returns>
        [Obsolete("This method will need to be modifed to use WorldItemUtils.GetAllItemsInStorable. Alternatively, the item itself can be moved into it's own class which implements deep searching of inventories")]
        bool HasItem(int itemId, int stackSize);

        /// <summary>
        /// Finds the count of an item in this inventory and in any children.
        /// </summary>
        /// <param name="itemId">The item id of the item to look for</param>
        /// <returns>The count of the item.</returns>
        [Obsolete("This method will need to be modifed to use WorldItemUtils.GetAllItemsInStorable. Alternatively, the item itself can be moved into it's own class which implements deep searching of inventories")]
        int CountItem(int itemId);

        /// <summary>
        /// Gets the entity stat component associated with this inventory, mostly used for owner comparison for inventory full checks. Can return null.
        /// </summary>
        /// <returns>The EntityStat component associated with this IStorable store</returns>
        EntityStats GetEntityStats();


        /// <summary>
        /// Tells the storable object to be inactive.
        /// </summary>
        void SuspendSync();

        /// <summary>
        /// Gets the gameobject associated with this storable object if it exists. Otherwise, returns null.
        /// </summary>
        /// <returns>The gameobject if it exists.</returns>
        GameObject GetGameObject();

        /// <summary>
        /// Tells the storable object to be active again.
        /// </summary>
        void ResumeSync();

        /// <summary>
        /// Moves the contents from one stroage object to another in one clump.
        /// </summary>
        /// <param name="storable"></param>
        void GiveAllTo(IStorable storable);

        /// <summary>
        /// Drops all items in this storage container into the world around the inventory.
        /// </summary>
        void DropAll();

        /// <summary>
        /// Writes the array of inventory items to a stream.
        /// </summary>
        /// <param name="invStream">The stream used to transfer the items.</param>
        /// <remarks>
        /// The position of the stream should always be at the end.
        /// </remarks>
        void WriteItemsToStream(BitStream invStream);

        /// <summary>
        /// Reads the array of inventory items from a stream.
        /// </summary>
        /// <param name="readStream">The stream used to transfer the items.</param>
        void ReadItemsFromStream(BitStream readStream);

        /// <summary>
        /// Can we put this item instance in this inventory at this slot?
        /// </summary>
        /// <param name="itemInstance">The item to check</param>
        /// <param name="slotNumber">The slot to check</param>
        /// <returns>True if the slot can accept an item, false otherwise</returns>
        bool CanStoreInSlot(ItemInstance itemInstance, int slotNumber);

        /// <summary>
        /// Checks to see of the calling player has authority over the inventory
        /// </summary>
        /// <param name="player">The calling player</param>
        /// <returns>True if the player can act, false otherwise.</returns>
        bool HasAuthority(NetworkPlayer player);

        /// <summary>
        /// Gets the starting storage slot that items can be added to.
        /// </summary>
        /// <returns>The starting storage slot.</returns>
        int GetInventoryStartingSlot();
		
		/// <summary>
		/// Configurator for the NavGraph ID that this inventory can auto move stored items to
		/// </summary>
		Int2 AutomoveRestriction { get; set; }

        /// <summary>
        /// Setting Capacity to this value reinitialises the inventory, as any Capacity change does.
        /// </summary>
        int GetDefaultCapacity();
    }
}
