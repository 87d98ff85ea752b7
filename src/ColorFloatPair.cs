using UnityEngine;

/// <summary>
/// A colour stop of a machine bar: the colour used at the threshold value.
/// </summary>
public class ColorFloatPair
{
    public ColorFloatPair(Color32 color, float value)
    {
        Color = color;
        Value = value;
    }

    public Color Color { get; private set; }
    public float Value { get; private set; }
}
