using System;
using UnityEngine;

/// <summary>
/// One ambient sound layer mixed by Non3DSoundManager: its source, how it blends and its weight.
/// </summary>
[Serializable]
public class WeightedAudioSource
{
    public enum AmbientBlendType
    {
        Normalize,
        Greedy,
        Overlay
    }

    public WeightedAudioSource(AudioSource source, AmbientBlendType type, float weight)
    {
        Source = source;
        Type = type;
        Weight = weight;
    }

    public AudioSource Source { get; private set; }
    public float Weight { get; set; }
    public bool Enabled { get; set; } = true;
    public AmbientBlendType Type { get; set; }
}
