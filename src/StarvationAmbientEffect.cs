/*
 * Accepts a starvation level and ignores it, with no visual or audio response.
 */
using UnityEngine;

public class StarvationAmbientEffect : HurtMonoBehavior, IAmbientEffect
{
    public void SetLevel(float level)
    {
    }
}
