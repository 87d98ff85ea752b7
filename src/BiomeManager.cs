using System;
using UnityEngine;

/// <summary>
/// Biome lookup for world positions, baked on a grid from the BiomeEffectors in the scene (baked
/// again when their number changes), and the biome effects on entities. OverridePreset (console
/// setbiome) puts the whole world in one biome; None lifts it.
/// </summary>
public class BiomeManager
{
    public static readonly BiomeManager Instance = new BiomeManager();

    private const float TransitionMargin = 0.5f;

    public EBiomePreset OverridePreset;

    private readonly GridManagerInt _grid = new GridManagerInt(64, 50f);
    private readonly BiomeCellData _entityCell = new BiomeCellData();
    private readonly BiomeCellData _emptyCell = new BiomeCellData();
    private BiomeCellData[] _cells;
    private int _bakedEffectorCount;

    public void FillGenerateBiomeData(Vector2 xz, BiomeCellData data)
    {
        if (OverridePreset != EBiomePreset.None)
        {
            data.CopyFrom(_emptyCell);
            data.Biome[0] = (byte)OverridePreset;
            data.Weights[0] = 255;
            return;
        }
        var effectors = RefTrackedBehavior<BiomeEffector>.GetAll();
        if (effectors.Count == 0)
        {
            data.CopyFrom(_emptyCell);
            return;
        }
        if (_cells == null || _bakedEffectorCount != effectors.Count)
        {
            _cells = BiomeUtility.Bake(_grid, effectors, TransitionMargin);
            _bakedEffectorCount = effectors.Count;
        }
        data.CopyFrom(_cells[_grid.GetCellIndex(xz)]);
    }

    /// <summary>
    /// Applies every biome's effect sets by the entity's weight in that biome (0 outside it, which
    /// clears them), keyed by the biased time of day.
    /// </summary>
    public void UpdateEffectsOnEntity(IBiomeAffectedObject entity)
    {
        var stats = entity.GetEntityStats();
        if (stats == null)
        {
            return;
        }
        FillGenerateBiomeData(entity.GetPosition().xz(), _entityCell);
        float dayFraction = Singleton<TimeManager>.HasInstance() ? Singleton<TimeManager>.Instance.GetBiasedTime() / 24f : 0.5f;
        foreach (EBiomePreset biome in Enum.GetValues(typeof(EBiomePreset)))
        {
            var configuration = BiomeConfigurationBuilder.GetConfiguration(biome);
            if (configuration == null)
            {
                continue;
            }
            float weight = 0f;
            for (int i = 0; i < _entityCell.Biome.Length; i++)
            {
                if (_entityCell.Biome[i] == (byte)biome)
                {
                    weight += _entityCell.Weights[i] / 255f;
                }
            }
            for (int i = 0; i < configuration.EntityEffectSets.Count; i++)
            {
                configuration.EntityEffectSets[i].Apply(stats, weight, dayFraction);
            }
        }
    }
}
