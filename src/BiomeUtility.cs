/*
 * Turns a set of placed biome effectors into per-cell biome weights. Bake samples every grid cell
 * through SampleBiomes. Sampling weighs the effectors by inverse distance, drops those below the
 * transition margin, and sums the rest per biome into a byte-weighted BiomeCellData. The file also
 * interpolates aesthetic settings between two history-buffer entries around a time, and maps a
 * biome byte to a debug colour.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BiomeUtility
{
    public static BiomeCellData[] Bake(GridManagerInt gridManager, List<BiomeEffector> _effectors, float _transitionMargin)
    {
        var result = new BiomeCellData[gridManager.UNSIGNED_GRID_MAX_SQUARED];
        for (int i = 0; i < gridManager.UNSIGNED_GRID_MAX_SQUARED; i++)
        {
            result[i] = SampleBiomes(_effectors, gridManager.GetCellCenter(i), _transitionMargin);
        }

        return result;
    }

    public static BiomeCellData SampleBiomes(List<BiomeEffector> effectors, Vector2 pos, float transitionMargin)
    {
        SortedList<float, BiomeEffector> distCutoff = new SortedList<float, BiomeEffector>();
        for (int i = 0; i < effectors.Count; i++)
        {
            if(effectors[i] == null || effectors[i].Equals(null)) continue;
            var effectorPos = effectors[i].transform.position.xz();
            var dist = Vector2.Distance(pos, effectorPos);
            // SortedList rejects duplicate keys, so equal distances are nudged apart by 0.001
            // until unique, which keeps both effectors.
            while (distCutoff.ContainsKey(dist))
                dist += 0.001f;
            distCutoff.Add(dist, effectors[i]);
        }
        var keys = distCutoff.Keys.ToList();
        var values = distCutoff.Values.ToList();

        var weights = new float[values.Count];

        var minDist = keys[0];

        weights[0] = 1;

        for (int i = values.Count-1; i >= 0; i--)
        {
            // Keys ascend, so weights descend from 1 at the nearest effector. Entries under the
            // margin therefore form a tail, and removing from the end keeps the weights and values
            // indices aligned.
            weights[i] = minDist/keys[i];
            if (weights[i] < transitionMargin)
            {
                values.RemoveAt(i);
            }
        }
        float magnitude = 0;
        for (int i = 0; i < values.Count; i++)
        {
            weights[i] -= transitionMargin;
            // Remaps the range from the margin up to 1 onto 0 to 1. With margin 0.3, the nearest
            // effector gets (1−0.3)/0.7 = 1, and one at twice the distance gets (0.5−0.3)/0.7 ≈
            // 0.286. Normalising then gives about 0.778 and 0.222.
            weights[i] = weights[i]* (1f/(1 - transitionMargin));
            magnitude += weights[i];
        }

        for (int i = 0; i < values.Count; i++)
        {
            weights[i] *= 1/magnitude;
        }

        //get biome weights

        //weird syntax but its to seperate out the biome part of the duo of each effector
        var weightsList = new SortedList<float, EBiomePreset>();
        var availableBiomes = Enum.GetValues(typeof (EBiomePreset)).Cast<EBiomePreset>().ToList();
        var blockDamageValues = new float[availableBiomes.Count];
        for (int i = 0; i < values.Count; i++)
        {
            // Effectors of the same biome add together, so each biome gets one combined weight,
            // indexed by its enum value.
            blockDamageValues[(int)values[i].BiomeType] += weights[i];

        }

        for (int i = 0; i < blockDamageValues.Length; i++)
        {
            if (blockDamageValues[i] > 0)
            {
                var weight = blockDamageValues[i];
                // Equal biome weights are nudged by 0.0001 so that both biomes fit in the sorted
                // list.
                while (weightsList.ContainsKey(weight))
                    weight += 0.0001f;
                weightsList.Add(weight,availableBiomes[i]);
            }
        }

        // return output
        var cellData = new BiomeCellData();
        // Entries come out in descending weight order; any beyond the Biome slots are dropped.
        for (int i = 0; i < weightsList.Count; i++)
        {
            if(i == cellData.Biome.Length) break;

            cellData.Biome[i] = (byte)weightsList.Values[weightsList.Count - 1 - i];
            // The sorted list ascends, so reading from its end yields the heaviest biome first.
            // Weight 0.778 becomes byte 198.
            cellData.Weights[i] = (byte)(weightsList.Keys[weightsList.Count - 1 - i] * 255);
        }

        return cellData;
    }

    public static ClimateAestheticEffector GetSkyboxSettingsFromBuffer(HistoryBufferNonSeq<ClimateAestheticEffector> buffer,
        float time, ref ClimateAestheticEffector result, bool preserveWriteHistory = false)
    {
        if (result == null) Debug.LogError("Something went wrong!");

        HistoryBufferTimeContainerNonSeq<ClimateAestheticEffector> last, next;
        buffer.FindTime(time, out next, out last);

        if (last == null)
        {
            // Without a lower entry, the result falls back to the entry after the time, or to
            // Empty when the buffer has neither.
            if (next == null) return result.Copy(ClimateAestheticEffector.Empty);
            return result.Copy(next.Data);
        }
        if (next == null)
        {
            return result.Copy(last.Data);
        }

        // When time equals last.Time this gives 0, and when it equals next.Time it gives 1. For
        // example, last.Time 10, next.Time 20 and time 15 give 1 − (−5/−10) = 0.5.
        float lerp = 1 - (float)((time - next.Time) / (last.Time - next.Time));

        ClimateAestheticEffector.Lerp(
            last.Data,
            next.Data,
            lerp, ref result, preserveWriteHistory);

        return result;
    }

    public static Color BiomeToColor(byte p)
    {
        var preset = (EBiomePreset) p;
        switch (preset)
        {
            case EBiomePreset.StartingCoast:
                return Color.red;
            case EBiomePreset.Arctic:
                return Color.blue;
        }

        // Presets other than the two listed map to a transparent colour.
        return Color.clear;
    }
}
