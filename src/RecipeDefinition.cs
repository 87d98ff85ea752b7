/*
 * Builds a crafting recipe by chaining calls. The constructor sets the generator, an empty
 * material list and a 5 s craft time, and each setter returns the same object. Category stays null
 * and Tier stays 0 until they are set.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

/// <summary>
/// A crafting recipe: what its generator makes, the materials it takes and how long it takes.
/// </summary>
public class RecipeDefinition
{
    public RecipeDefinition(IItemGenerator generator)
    {
        Generator = generator;
        Materials = new List<ItemInstance>();
        CraftTime = 5f;
    }

    public IItemGenerator Generator { get; private set; }
    public List<ItemInstance> Materials { get; private set; }
    public float CraftTime { get; private set; }
    public string Category { get; private set; }
    public int Tier { get; private set; }

    public RecipeDefinition AddMaterial(EItemCode item, int count)
    {
        // Each call adds its own item instance, so naming one code twice gives two entries.
        Materials.Add(Singleton<GlobalItemManager>.Instance.ConstructItem(item, count));
        return this;
    }

    public RecipeDefinition SetCategory(string category)
    {
        Category = category;
        return this;
    }

    public RecipeDefinition SetCraftTime(float craftTime)
    {
        CraftTime = craftTime;
        return this;
    }

    public RecipeDefinition SetTier(int tier)
    {
        Tier = tier;
        return this;
    }
}
