/*
 * Declares a static direction helper that returns a fixed upward vector.
 */
using UnityEngine;

public class InaccuracyCalculator
{
    
    public InaccuracyCalculator()
    {

    }

    public static Vector3 TargetDirection(Vector3 aimDirection, float recoilDepth, int randomSeed, float movementStability)
    {
       return Vector3.up;
    }
}
