using UnityEngine;

#if DUPLICATE_OF_CORE_TYPE
/// <summary>
/// Receives an effect strength; the implementations here treat 0 as off.
/// </summary>
public interface IAmbientEffect
{
    void SetLevel(float level);
}
#endif
