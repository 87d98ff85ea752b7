/*
 * Maps each loot config to a fixed array of entries and turns one config into a fresh list of item
 * stacks on each call. RollConfig rolls every entry of the table on its own, so one roll can yield
 * several stacks or none. It looks each item up through GlobalItemManager to cap the stack count.
 * Several animal configs share the SmallAnimal, LargeAnimal and Bird arrays, so editing one of
 * those arrays changes every config that uses it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rolls the loot table of an ELootConfig: each entry drops with its chance, in a stack of Min to
/// Max (at most the item's MaxStackSize). Configs without a table roll nothing.
/// </summary>
public class LootCalculator
{
    private struct LootEntry
    {
        public EItemCode Item;
        public int Min;
        public int Max;
        /// <summary>
        /// Compared against Random.value: a chance of 1 always drops, and 0.5 drops about half the
        /// time.
        /// </summary>
        public float Chance;
    }

    /// <summary>
    /// Chance defaults to 1, so an entry written with three arguments always drops.
    /// </summary>
    private static LootEntry E(EItemCode item, int min, int max, float chance = 1f)
    {
        return new LootEntry { Item = item, Min = min, Max = max, Chance = chance };
    }

    private static readonly LootEntry[] SmallAnimal = { E(EItemCode.AnimalFat, 1, 2), E(EItemCode.Leather, 1, 2), E(EItemCode.AnimalTendon, 1, 1, 0.5f) };
    private static readonly LootEntry[] LargeAnimal = { E(EItemCode.AnimalFat, 2, 4), E(EItemCode.Leather, 2, 4), E(EItemCode.AnimalTendon, 1, 2) };
    private static readonly LootEntry[] Bird = { E(EItemCode.Feather1, 2, 4), E(EItemCode.Feather2, 1, 2, 0.5f), E(EItemCode.AnimalFat, 1, 1) };

    // After the shared tables: static fields start in the order written, and the instance reads them.
    public static readonly LootCalculator Instance = new LootCalculator();

    /// <summary>
    /// Each key may appear once, because a collection initializer adds entries one by one and a
    /// duplicate key would throw while the static Instance is being built.
    /// </summary>
    private readonly Dictionary<ELootConfig, LootEntry[]> _tables = new Dictionary<ELootConfig, LootEntry[]>
    {
        { ELootConfig.GroundLog, new[] { E(EItemCode.Wood, 3, 6) } },
        { ELootConfig.Tree, new[] { E(EItemCode.Wood, 8, 15), E(EItemCode.Amber, 1, 1, 0.1f) } },
        { ELootConfig.Driftwood, new[] { E(EItemCode.Wood, 2, 4) } },
        { ELootConfig.PlainRock, new[] { E(EItemCode.Stone, 5, 10), E(EItemCode.Flint, 1, 2, 0.3f) } },
        { ELootConfig.IronRock, new[] { E(EItemCode.Magnet, 2, 5), E(EItemCode.Stone, 1, 3) } },
        { ELootConfig.Limestone, new[] { E(EItemCode.LimeStone, 4, 8) } },
        { ELootConfig.Coal, new[] { E(EItemCode.Coal, 3, 6) } },
        { ELootConfig.RedRock, new[] { E(EItemCode.Stone, 3, 6), E(EItemCode.Amber, 1, 1, 0.2f) } },
        { ELootConfig.TealRock, new[] { E(EItemCode.Stone, 2, 4), E(EItemCode.Flint, 1, 2) } },
        { ELootConfig.ClayBlock, new[] { E(EItemCode.Clay, 4, 8) } },
        { ELootConfig.FlintRock, new[] { E(EItemCode.Flint, 3, 6) } },
        { ELootConfig.GroundFlint, new[] { E(EItemCode.Flint, 1, 2) } },
        { ELootConfig.ExplodableRock1, new[] { E(EItemCode.Stone, 10, 20), E(EItemCode.Flint, 2, 4), E(EItemCode.Coal, 1, 3) } },
        { ELootConfig.Metal2, new[] { E(EItemCode.ShapedMetal2, 1, 2) } },
        { ELootConfig.Metal3, new[] { E(EItemCode.ShapedMetal3, 1, 2) } },
        { ELootConfig.Metal4, new[] { E(EItemCode.ShapedMetal4, 1, 2) } },
        { ELootConfig.Cotton, new[] { E(EItemCode.WeakString, 1, 3) } },
        { ELootConfig.Owrong, new[] { E(EItemCode.MouldyOwrong, 1, 3) } },
        { ELootConfig.AutomaticDrill, new[] { E(EItemCode.Stone, 1, 3), E(EItemCode.Flint, 1, 1, 0.3f), E(EItemCode.Coal, 1, 1, 0.3f) } },
        { ELootConfig.OilDrill, new[] { E(EItemCode.Gasoline, 1, 1) } },
        { ELootConfig.TestBoltAction, new[] { E(EItemCode.BoltAction, 1, 1), E(EItemCode.Bullet, 10, 20) } },
        { ELootConfig.Shigi, SmallAnimal },
        { ELootConfig.ForestShigi, SmallAnimal },
        { ELootConfig.WolfShigi, SmallAnimal },
        { ELootConfig.TropicalForrestShigi, SmallAnimal },
        { ELootConfig.AcrticShigi, new[] { E(EItemCode.ArcticPelt, 1, 1), E(EItemCode.AnimalFat, 1, 2), E(EItemCode.AnimalTendon, 1, 1, 0.5f) } },
        { ELootConfig.Tokar, SmallAnimal },
        { ELootConfig.TokarAlbino, SmallAnimal },
        { ELootConfig.Shepherd, LargeAnimal },
        { ELootConfig.Bor, LargeAnimal },
        { ELootConfig.RadiationBor, LargeAnimal },
        { ELootConfig.Rafaga, Bird },
        { ELootConfig.ParrotTokar, Bird },
        { ELootConfig.BlueTokar, Bird },
        { ELootConfig.Yeti, new[] { E(EItemCode.ArcticPelt, 2, 4), E(EItemCode.AnimalFat, 3, 5) } },
        { ELootConfig.Bigfoot, new[] { E(EItemCode.SasquachPelt, 1, 2), E(EItemCode.AnimalFat, 3, 5) } },
        { ELootConfig.ConsumableLootCrate, new[] { E(EItemCode.MouldyOwrong, 1, 3), E(EItemCode.AnimalFat, 1, 2, 0.5f) } },
        { ELootConfig.WeaponLootCrate, new[] { E(EItemCode.Arrow, 5, 15, 0.5f), E(EItemCode.Bullet, 5, 15, 0.5f), E(EItemCode.ShotgunShell, 3, 8, 0.3f), E(EItemCode.Spear, 1, 1, 0.2f), E(EItemCode.Bow, 1, 1, 0.1f) } },
        { ELootConfig.CommonLootCrate, new[] { E(EItemCode.Wood, 5, 10), E(EItemCode.Stone, 5, 10), E(EItemCode.WeakString, 1, 3), E(EItemCode.Leather, 1, 2, 0.5f) } },
    };

    public List<ItemInstance> RollConfig(ELootConfig config)
    {
        // A new list on every call, so callers may keep or change it. An unknown config gets it
        // back empty.
        var result = new List<ItemInstance>();
        LootEntry[] table;
        if (!_tables.TryGetValue(config, out table))
        {
            return result;
        }
        for (int i = 0; i < table.Length; i++)
        {
            // Each entry is rolled on its own. For Tree, wood always drops, while amber drops only
            // when Random.value is at most 0.1.
            if (Random.value > table[i].Chance)
            {
                continue;
            }
            var item = Singleton<GlobalItemManager>.Instance.GetItem((int)table[i].Item);
            // When the manager returns null for an item code, only that entry is skipped and the
            // rest of the table is still rolled.
            if (item == null)
            {
                continue;
            }
            // Random.Range with int arguments excludes its upper bound, hence Max + 1, so Wood 8
            // to 15 can give 15. The roll is then capped: with a MaxStackSize of 10, a roll of 12
            // becomes 10.
            int count = Mathf.Min(Random.Range(table[i].Min, table[i].Max + 1), item.MaxStackSize);
            // Empty stacks are dropped, which a Min of zero or a MaxStackSize below one would
            // otherwise produce.
            if (count > 0)
            {
                result.Add(new ItemInstance(item, count));
            }
        }
        return result;
    }
}
