/*
 * Defines the shared base for item definitions, built through fluent chaining calls that each
 * return the concrete subclass via the TLeafClass type parameter. Both constructors run Init
 * first. Init sets the defaults: stack size 1, empty transition lists, a generic category key, the
 * WorldItem ground prefab and six tooltip panels. The chaining methods then override these one
 * setting at a time. The name and icon getters fall back to the runtime type name when no key was
 * given. Per-player equipped state lives on an EquippedHandlerBase rather than on the item: the
 * protected create and destroy helpers write it, and the public accessors cast it back to
 * TEquippedState.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core
{
    /// <summary>
    /// TLeafClass must be the deriving class itself, because every chaining method casts this to
    /// it; a mismatched argument makes those casts throw InvalidCastException.
    /// </summary>
    public abstract class BaseItem<TLeafClass, TEquippedState> where TLeafClass : BaseItem<TLeafClass, TEquippedState>, IItem where TEquippedState : new()
    {

        #region Fields

        /// <summary>
        /// Upper bound enforced by StackSize; for example StackSize(300) logs a warning and stores
        /// 255.
        /// </summary>
        private const int MAXIMUM_STACK_SIZE = 255;
        protected EItemRarity Rarity;
        private float _weight = 1f;

        protected string NameKey;
        protected string DescriptiveCategoryKey;
        protected string IconName;
        protected string GroundPrefabName;

        private string _descriptionTag;

        private List<EToolTipPanel> _tooltipPanels;

        #endregion

        #region Constructors

        /// <summary>
        /// Maximum stack size is dictated by the item, not how much you can fit in your backpack.
        /// </summary>
        public BaseItem(int itemId, string nameKey, string iconName)
        {
            // Init runs before these assignments so the arguments override its defaults.
            Init();
            ItemId = itemId;
            NameKey = nameKey;
            IconName = iconName;
            WillDropOnDeath = false;
        }

        /// <summary>
        /// Leaves ItemId at 0 and NameKey and IconName null, so the name and icon getters fall back
        /// to the type name.
        /// </summary>
        protected BaseItem()
        {
            Init();
        }

        private void Init()
        {
            MaxStackSize = 1;
            ResourceTransitions = new List<EntityStatResourceTransition>();
            EventTransitions = new List<EntityStatEventTransition>();
            DescriptiveCategoryKey = "Items/Categories/Item";
            GroundPrefabName = "WorldItem";
            _tooltipPanels = new List<EToolTipPanel>();

            // Default tooltip order; AddTooltipPanel appends after these and skips any panel
            // already present, so reordering needs ClearPanels first.
            _tooltipPanels.Add(EToolTipPanel.Icon);
            _tooltipPanels.Add(EToolTipPanel.Title);
            _tooltipPanels.Add(EToolTipPanel.GenericMain);
            _tooltipPanels.Add(EToolTipPanel.Modifiers);
            _tooltipPanels.Add(EToolTipPanel.TransitionsPanel);
            _tooltipPanels.Add(EToolTipPanel.DescriptionPanel);
        }

        #endregion

        #region Properties

        public List<EntityStatResourceTransition> ResourceTransitions { get; set; }
        public List<EntityStatEventTransition> EventTransitions { get; set; }
        public ForceUnequipDelegate ForceUnequipEvent { get; set; }
        public int ItemId { get; set; }
        public int MaxStackSize { get; private set; }
        public bool WillDropOnDeath { get; private set; }

        #endregion

        #region Public Methods

        public virtual bool IsUnique()
        {
            return true;
        }

        /// <summary>
        /// Matching is by ItemId alone; rarity, weight and other settings are not compared.
        /// </summary>
        public virtual bool StacksWith(IItem item)
        {
            return item.ItemId == ItemId;
        }

        public virtual string GetNameKey()
        {
            // Without a key, a subclass named Pickaxe would return "Pickaxe".
            return NameKey ?? GetType().Name;
        }

        public virtual string GetIconName()
        {
            return IconName ?? GetType().Name;
        }

        public string GetDescriptionTag()
        {
            return _descriptionTag;
        }

        public TLeafClass SetDescriptionTag(string descriptionTag)
        {
            _descriptionTag = descriptionTag;
            return (TLeafClass)this;
        }

        public virtual EItemRarity GetItemRarity()
        {
            return Rarity;
        }

        public virtual EEquipType GetEquipType()
        {
            return EEquipType.None;
        }

        public virtual string GetEffectsString()
        {
            return string.Empty;
        }

        public TLeafClass WorldItemPrefab(string prefabName)
        {
            GroundPrefabName = prefabName;
            return (TLeafClass)this;
        }

        public virtual string GetDescriptiveCategoryTag()
        {
            return DescriptiveCategoryKey;
        }

        #region Equipped State

        /// <summary>
        /// CAUTION:::: IF YOU USE THIS WITH THE LOCAL PLAYER, IT MUST BE THE PREDICTED INVENTORY!
        /// </summary>
        public TEquippedState EquippedState(EquippedHandlerBase player)
        {
            // The handler stores the state untyped; if it was created by an item with another
            // state type, this cast throws InvalidCastException.
            return (TEquippedState)player.EquippedState;
        }

        protected TEquippedState CreateEquippedState(EquippedHandlerBase player)
        {
            // Replaces whatever state the handler already held, so a previous item's state is
            // discarded.
            player.EquippedState = new TEquippedState();
            return (TEquippedState)player.EquippedState;
        }

        protected void DestroyEquippedState(EquippedHandlerBase player)
        {
            player.EquippedState = null;
        }

        public TEquippedState EquippedGearState(EquippedHandlerBase player, int slotNumber)
        {
            return (TEquippedState)player.EquippedGearState[slotNumber];
        }

        protected TEquippedState CreateEquippedGearState(EquippedHandlerBase player, int slotNumber)
        {
            player.EquippedGearState[slotNumber] = new TEquippedState();
            return (TEquippedState)player.EquippedGearState[slotNumber];
        }

        protected void DestroyEquippedGearState(EquippedHandlerBase player, int slotNumber)
        {
            player.EquippedGearState[slotNumber] = null;
        }
        #endregion Equipped State

        #endregion

        #region Chaining Methods

        /// <summary>
        /// Values above 255 are clamped with a warning; smaller values, including zero, are stored
        /// unchanged.
        /// </summary>
        public TLeafClass StackSize(int size)
        {
            if (size > MAXIMUM_STACK_SIZE)
            {
                Debug.LogWarning(String.Format("Maximum stack size is {0}!", MAXIMUM_STACK_SIZE));
                size = MAXIMUM_STACK_SIZE;
            }
            MaxStackSize = size;
            return (TLeafClass)this;
        }

        public TLeafClass AddResourceTransition(EntityStatResourceTransition transition)
        {
            ResourceTransitions.Add(transition);
            // The transitions panel is already in the default layout, so this only re-adds it
            // after ClearPanels removed it.
            AddTooltipPanel(EToolTipPanel.TransitionsPanel);
            return (TLeafClass)this;
        }

        public List<EToolTipPanel> GetToolTipLayout()
        {
            // Returns the item's own list, so changes a caller makes to it alter this item's
            // layout.
            return _tooltipPanels;
        }

        public TLeafClass ClearPanels()
        {
            _tooltipPanels.Clear();
            return (TLeafClass)this;
        }

        public TLeafClass SetRarity(EItemRarity rarity)
        {
            Rarity = rarity;
            return (TLeafClass)this;
        }

        public TLeafClass SetDescriptiveCategory(string category)
        {
            DescriptiveCategoryKey = category;
            return (TLeafClass)this;
        }

        public TLeafClass SetWeight(float weight)
        {
            _weight = weight;
            return (TLeafClass)this;
        }

        public TLeafClass SetWillDropOnDeath(bool willDropOnDeath)
        {
            WillDropOnDeath = willDropOnDeath;
            return (TLeafClass)this;
        }

        public TLeafClass AddTooltipPanel(EToolTipPanel panel)
        {
            if (_tooltipPanels.Contains(panel))
            {
                return (TLeafClass)this;
            }

            _tooltipPanels.Add(panel);
            return (TLeafClass)this;
        }

        #endregion

        #region Interface Methods

        public float GetWeight()
        {
            return _weight;
        }

        /// <summary>
        /// Fixed for all items unless overridden; unlike GetDescriptiveCategoryTag it does not
        /// follow SetDescriptiveCategory.
        /// </summary>
        public virtual string GetClassTag()
        {
            return "Items/Categories/Item";
        }

        #endregion
    }
}
