namespace Assets.Scripts.Core
{
    /// <summary>
    /// Describes the rarity of the item.
    /// </summary>
    public enum EItemRarity
    {
        /// <summary>
        /// Values run from 0 for Common to 4 for Unique in declaration order.
        /// </summary>
        Common,
        Uncommon,
        Rare,
        Legendary,
        Unique
    }
}
