/*
 * Accepts a terrain placement only when enough probe points find ground with a downward ray,
 * counting probes that sit above ground separately from those that are in it.
 */
using UnityEngine;

public class ConstructionPrefabTerrainPlacement : ConstructionPrefabGroundPlacement
{
    public Transform[] GroundcastPositions;

    public float PositiveGroundCastDistance;

    public float BelowGroundTolerance = 3f;

    public int MinAboveGround = 1;

    public int MinCrossingGround = 3;

    public override bool ValidatePosition(Vector3 position, Quaternion rotation)
    {
        int aboveGroundCount = 0;
        int inGroundCount = 0;
        for (int i = 0; i < GroundcastPositions.Length; i++)
        {
            Vector3 probePoint = position + rotation * GroundcastPositions[i].localPosition;
            // The ray starts BelowGroundTolerance above the probe and ends
            // PositiveGroundCastDistance below it. With tolerance 3 and distance 1, ground 0.5
            // below gives a hit at 3.5 (above ground), ground 1 above gives 2 (in ground), and
            // ground 2 below misses and counts for neither.
            if (Physics.Raycast(probePoint + Vector3.up * BelowGroundTolerance, Vector3.down, out var hitInfo, PositiveGroundCastDistance + BelowGroundTolerance, 2097152))
            {
                if (hitInfo.distance > BelowGroundTolerance)
                {
                    aboveGroundCount++;
                }
                if (hitInfo.distance <= BelowGroundTolerance)
                {
                    inGroundCount++;
                }
            }
        }
        // Needs at least MinAboveGround above-ground probes and MinCrossingGround hitting probes
        // in total.
        return aboveGroundCount >= MinAboveGround && aboveGroundCount + inGroundCount >= MinCrossingGround && !HasDuplicateRemovalPoint();
    }
}
