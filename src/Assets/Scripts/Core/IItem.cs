using System.Collections.Generic;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// A delegate used to handle having an item's owner be removed on self destruct.
    /// </summary>
    public delegate void ForceUnequipDelegate();

    /// <summary>
    /// An interface to describe items in the world.
    /// </summary>
    /// <remarks>
    /// Keep in mind that information is both compressed while being sent over the internet,
    /// and also transmitted differently between static and dynamic states, so be sure not to 
    /// have anything important in the dynamic state that can't change. Also, important information
    /// WILL be lost between the static->dynamic or dynamic->static stages. Also, no information will
    /// be send the slot number.
    /// </remarks>
    public interface IItem : INetSerialiable<EItemStateType>
    {
        /// <summary>
        /// Fired when the equipped item is told to initialize itself on the server.
        /// </summary>
        /// <param name="player">The local player that the item is being eqipped to.</param>
        /// <param name="slotNumber">The slot the item will be equipped to.</param>
        /// <remarks>
        /// This method is responsible for initalializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerServer.UpdateItems"/ in 
        /// <see cref="EquippedHandlerServer"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerServer.UpdateItems"/>
        /// <seealso cref="EquippedHandlerServer"/>
        void EquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Fired on server, dictates per-time input for when the equip item is called. 
        /// </summary>
        /// <param name="delta">The amount of time since the last update</param>
        /// <param name="itemInstance">The instance of the item stored in the inventory slot</param>
        /// <param name="EquippedHandler">The player's equipped item handler server script</param>
        /// <param name="input">The user's disired inputs</param>
        /// <remarks>
        /// This method is responsible for updating the item. Every update does NOT call this method
        /// but a major update does call this method. This is where input is passed in. See 
        /// <see cref="EquippedHandlerServer.UpdateItems"/ in <see cref="EquippedHandlerServer"/> 
        /// for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerServer.UpdateItems"/>
        /// <seealso cref="EquippedHandlerServer"/>
        void UpdateEqippedServer(float delta, ItemInstance itemInstance, EquippedHandlerServer EquippedHandler, ref InputControls input, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Fired on server, used to uninitalize the item.
        /// </summary>
        /// <param name="player">The local player that the item is being unequipped to.</param>
        /// <param name="slotNumber">The slot the item will be unequipped from.</param>
        /// <remarks>
        /// This method is responsible for unintializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerServer.UpdateItems"/ in 
        /// <see cref="EquippedHandlerServer"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerServer.UpdateItems"/>
        /// <seealso cref="EquippedHandlerServer"/>
        void UnEquipServer(EquippedHandlerServer player, int slotNumber, bool gearSlot = false);


        /// <summary>
        /// Fired when the equipped item is told to initialize itself for the owner.
        /// </summary>
        /// <param name="player">The local player that the item is being eqipped to.</param>
        /// <param name="slotNumber">The slot the item will be equipped to.</param>
        /// <remarks>
        /// This method is responsible for initalializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerOwner.UpdateItems"/ in 
        /// <see cref="EquippedHandlerOwner"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerOwner.UpdateItems"/>
        /// <seealso cref="EquippedHandlerOwner"/>
        void EquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false);


        /// <summary>
        /// Fired on client, dictates per-time input for when the equip item is called. 
        /// </summary>
        /// <param name="delta">The amount of time since the last update</param>
        /// <param name="itemInstance">The instance of the item stored in the inventory slot</param>
        /// <param name="EquippedHandler">The player's equipped item handler owner script</param>
        /// <param name="input">The user's disired inputs</param>
        /// <remarks>
        /// This method is responsible for updating the item. Every update does NOT call this method
        /// but a major update does call this method. This is where input is passed in. See 
        /// <see cref="EquippedHandlerOwner.UpdateItems"/ in <see cref="EquippedHandlerOwner"/> 
        /// for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerOwner.UpdateItems"/>
        /// <seealso cref="EquippedHandlerOwner"/>
        void UpdateEqippedOwner(float delta, ItemInstance itemInstance, EquippedHandlerOwner EquippedHandler, ref InputControls input, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Fired on client, used to uninitalize the item.
        /// </summary>
        /// <param name="player">The local player that the item is being unequipped to.</param>
        /// <param name="slotNumber">The slot the item will be unequipped from.</param>
        /// <remarks>
        /// This method is responsible for unintializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerOwner.UpdateItems"/ in 
        /// <see cref="EquippedHandlerOwner"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerOwner.UpdateItems"/>
        /// <seealso cref="EquippedHandlerOwner"/>
        void UnEquipOwner(EquippedHandlerOwner player, int slotNumber, bool gearSlot = false);


        /// <summary>
        /// Fired on client to all non-local players, used to initialize the item.
        /// </summary>
        /// <param name="player">The local player that the item is being eqipped to.</param>
        /// <param name="slotNumber">The slot the item will be equipped to.</param>
        /// <remarks>
        /// This method is responsible for initalializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerProxy.UpdateItems"/ in 
        /// <see cref="EquippedHandlerProxy"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerProxy.UpdateItems"/>
        /// <seealso cref="EquippedHandlerProxy"/>
        void EquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Fired on client to all non-local players, used to update the item's look, feel, etc.
        /// </summary>
        /// <param name="delta">The amount of time since the last update</param>
        /// <param name="itemInstance">The instance of the item stored in the inventory slot</param>
        /// <param name="EquippedHandle">The player's equipped item handler proxy script</param>
        /// <remarks>
        /// This method is responsible for updating the item. Every update does NOT call this method
        /// but a major update does call this method. See 
        /// <see cref="EquippedHandlerProxy.UpdateItems"/ in <see cref="EquippedHandlerProxy"/> 
        /// for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerProxy.UpdateItems"/>
        /// <seealso cref="EquippedHandlerProxy"/>
        void UpdateEqippedProxy(float delta, ItemInstance itemInstance, EquippedHandlerProxy EquippedHandler, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Fired on the client to all non-local players, used to uninitalize the item.
        /// </summary>
        /// <param name="player">The local player that the item is being unequipped to.</param>
        /// <param name="slotNumber">The slot the item will be unequipped from.</param>
        /// <remarks>
        /// This method is responsible for unintializing the item. This is the first 
        /// point of contact. See <see cref="EquippedHandlerProxy.UpdateItems"/ in 
        /// <see cref="EquippedHandlerProxy"/> for the progression of equipping.
        /// </remarks>
        /// <seealso cref="EquippedHandlerProxy.UpdateItems"/>
        /// <seealso cref="EquippedHandlerProxy"/>
        void UnEquipProxy(EquippedHandlerProxy player, int slotNumber, bool gearSlot = false);

        /// <summary>
        /// Returns the name of the prefab used to show the item in the world.
        /// </summary>
        /// <returns>The world prefab name.</returns>
        string GetWorldPrefabName();

        /// <summary>
        /// Used to check and see if two items can stack in an inventory slot.
        /// </summary>
        /// <param name="item">The item to see if it can stack with this item instance.</param>
        /// <returns>True if the items can type and are of the same state type.</returns>
        bool StacksWith(IItem item);

        /// <summary>
        /// Returns the key in the localization asset bundle used for the name of the item instance.
        /// </summary>
        /// <returns>The asset bundle key for the item instance's name.</returns>
        string GetNameKey();

        /// <summary>
        /// The id of the item for inventory systems.
        /// </summary>
        int ItemId { get; set; }

        /// <summary>
        /// Returns the icon name associated with the item.
        /// </summary>
        /// <returns>The icon name associated with the item.</returns>
        string GetIconName();

        /// <summary>
        /// Returns the ESlotType of the item.
        /// </summary>
        /// <returns>The ESlotType of the item.</returns>
        ESlotType GetSlotType();

        /// <summary>
        /// Returns if the item is unique or not. Prevents an item from being placed into 
        /// the inventory twice. This only checks for instances of the same item. (i.e.
        /// two guns of different types of gun will return false given the gun items are
        /// two different classes, but two guns of the same instance will return true given
        /// the gun items would be of the same class.)
        /// </summary>
        /// <returns>True if it is unique, false otherwise.</returns>
        bool IsUnique();

        /// <summary>
        /// Returns the type of equiptable item.
        /// </summary>
        /// <returns>The EEquipType enum object.</returns>
        EEquipType GetEquipType();

        /// <summary>
        /// Returns the layout of the tool tip window as it shows information about the item. Information
        /// is shown in a from-top-to-bottom, left-to-right arrangement. 
        /// </summary>
        /// <returns></returns>
        List<EToolTipPanel> GetToolTipLayout();

        /// <summary>
        /// The count of how many of each item can be stacked in a single inventory slot. 
        /// </summary>
        int MaxStackSize { get;}

        /// <summary>
        /// Returns the EItemRarity of this item.
        /// </summary>
        EItemRarity GetItemRarity();

        /// <summary>
        /// Returns the key in the localization asset bundle used for the effects of item instance.
        /// </summary>
        /// <returns>The asset bundle key for the item instance's effects.</returns>
        string GetEffectsString();

        /// <summary>
        /// Returns the key in the localization asset bundle for the descriptive tag of the item instance.
        /// </summary>
        /// <returns>The asset bundle key for the item instance's description.</returns>
        string GetDescriptiveCategoryTag();

        /// <summary>
        /// The resource transitions that can occur when this item is not equipped.
        /// </summary>
        List<EntityStatResourceTransition> ResourceTransitions { get; set; }

        /// <summary>
        /// The event transitions that can occur when this item is not equipped.
        /// </summary>
        List<EntityStatEventTransition> EventTransitions { get; set; }

        /// <summary>
        /// Returns the weight of the individual item instance
        /// </summary>
        /// <returns>The weight as a floating point number (kilograms)</returns>
        float GetWeight();

        /// <summary>
        /// Will this item drop on death?
        /// </summary>
        bool WillDropOnDeath{get;}

        /// <summary>
        /// Returns the key in the localization asset bundle for the descriptive text of the item.
        /// </summary>
        /// <returns>The asset bundle key for the item instance's description.</returns>
        string GetDescriptionTag();

        /// <summary>
        /// Returns the key in the localization asset bundle of the item class.
        /// </summary>
        /// <returns>The asset bundle key for the item's class.</returns>
        string GetClassTag();
    }
}
