/*
 * Scales the emission of every child particle system by how much of its biome cell belongs to the
 * listed biomes and by a time-of-day curve. Awake stores each system's starting emission rate, and
 * each SlowUpdate multiplies that stored rate by the current factor. As a result, repeated updates
 * never compound. The last combined factor is kept in LastAmount.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class BiomeDrivenParticleEffect : SlowUpdater
{
    [SerializeField]
    public List<EBiomePreset> Biomes;
    private IBiomeAffectedObject _object;

    public BiomeCellData BiomeCellData;
    private BiomeManager _biomeManager;
    private ParticleSystem[] _particleSystems;
    private float[] _particleSystemInitialEmissionRates;
    public float LastAmount;
    public AnimationCurve TimeCurve = new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));

    public bool ApplyTimeBias = true;

    private void Awake()
    {
        _object = transform.GetComponentByInterfaceInAncestors<BiomeObject>();
        _particleSystems = GetComponentsInChildren<ParticleSystem>();
        // Filled from the child systems' rates at wake-up, before any SlowUpdate changes them, so
        // SlowUpdate always scales from these values.
        _particleSystemInitialEmissionRates = new float[_particleSystems.Length];
        _biomeManager = BiomeManager.Instance;

        BiomeCellData = new BiomeCellData();

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            _particleSystemInitialEmissionRates[i] = _particleSystems[i].emissionRate;
        }
    }

    public override float SlowUpdate(float tickSizes)
    {
        _biomeManager.FillGenerateBiomeData(_object.GetPosition().xz(), BiomeCellData);
        // Nothing here..
        if (BiomeCellData.IsEmpty)
        {
            BiomeCellData.Biome[0] = (byte) EBiomePreset.StartingCoast;
            BiomeCellData.Weights[0] = 255;
        }

        float lerpAmount = 0;
        var gamesTime = Singleton<TimeManager>.Instance.GetCurrentGameTime().DayPercentage;
        // Biased time is in hours, so dividing by 24 maps it onto the same 0–1 day range as
        // DayPercentage for the curve.
        if (ApplyTimeBias) gamesTime = Singleton<TimeManager>.Instance.GetBiasedTime() / 24f;


        float timeModifier = TimeCurve.Evaluate(gamesTime);

        for (int i = 0; i < BiomeCellData.Biome.Length; i++)
        {
            if (Biomes.Contains((EBiomePreset)BiomeCellData.Biome[i]))
            {
                // Byte weights sum to about 1. For example, matching weights 198 and 57 give 0.776
                // + 0.224 = 1.0, while matching only 198 gives 0.776.
                lerpAmount += BiomeCellData.Weights[i] / 255f;
            }
        }

        for (int i = 0; i < _particleSystems.Length; i++)
        {
            var amount = lerpAmount * timeModifier * _particleSystemInitialEmissionRates[i];
            // Emission is switched off entirely when the scaled rate is effectively zero, rather
            // than leaving it running at a tiny rate.
            _particleSystems[i].enableEmission = !Mathf.Approximately(amount, 0);
            _particleSystems[i].emissionRate = amount;
        }

        LastAmount = lerpAmount * timeModifier;

        return 5;
    }
}
