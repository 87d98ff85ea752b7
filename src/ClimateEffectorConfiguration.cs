using System.Collections.Generic;

/// <summary>
/// What a weather preset or biome does: effect sets applied to entities, and sky looks keyed by
/// time (lifetime weight for weather, day fraction for biomes) that are added, multiplied or laid
/// over the sky. Keys must be added in ascending order.
/// </summary>
public class ClimateEffectorConfiguration
{
    private readonly List<EntityEffectSet> _entityEffectSets = new List<EntityEffectSet>();
    private readonly HistoryBufferNonSeq<ClimateAestheticEffector> _additive = new HistoryBufferNonSeq<ClimateAestheticEffector>();
    private readonly HistoryBufferNonSeq<ClimateAestheticEffector> _multiplicative = new HistoryBufferNonSeq<ClimateAestheticEffector>();
    private readonly HistoryBufferNonSeq<ClimateAestheticEffector> _override = new HistoryBufferNonSeq<ClimateAestheticEffector>();

    public List<EntityEffectSet> EntityEffectSets
    {
        get { return _entityEffectSets; }
    }

    public HistoryBufferNonSeq<ClimateAestheticEffector> EnvironmentEffectorsAdditive
    {
        get { return _additive; }
    }

    public HistoryBufferNonSeq<ClimateAestheticEffector> EnvironmentEffectorsMultiplicative
    {
        get { return _multiplicative; }
    }

    public HistoryBufferNonSeq<ClimateAestheticEffector> EnvironmentEffectorsOverride
    {
        get { return _override; }
    }

    public ClimateEffectorConfiguration AddEffectSet(EntityEffectSet effectSet)
    {
        _entityEffectSets.Add(effectSet);
        return this;
    }

    public ClimateEffectorConfiguration AddOverrideAestheticEffector(ClimateAestheticEffector effector, double key)
    {
        return AddAt(_override, effector, key);
    }

    public ClimateEffectorConfiguration AddAdditiveAestheticEffector(ClimateAestheticEffector effector, double key)
    {
        return AddAt(_additive, effector, key);
    }

    private ClimateEffectorConfiguration AddAt(HistoryBufferNonSeq<ClimateAestheticEffector> buffer, ClimateAestheticEffector effector, double key)
    {
        // Copy also carries the write flags, which decide what an override blends.
        buffer.GetForSave(key).Copy(effector);
        return this;
    }
}
