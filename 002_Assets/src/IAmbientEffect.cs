using UnityEngine;

/// <summary>
/// Receives an effect strength; the implementations here treat 0 as off.
/// </summary>
public interface IAmbientEffect
{
    void SetLevel(float level);
}
