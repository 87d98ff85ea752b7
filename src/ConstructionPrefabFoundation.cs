/*
 * Places foundations only where the ground supports them: each probe transform is raycast down
 * against the ground mask, and the hits are classified as above ground or embedded.
 */
using UnityEngine;

public class ConstructionPrefabFoundation : ConstructionPrefab
{
    public Transform[] GroundcastPositions;
    public float PositiveGroundCastDistance;
    public float BelowGroundTolerance = 3f;

    public override bool ValidatePosition(Vector3 position, Quaternion rotation)
    {
        int aboveGroundCount = 0;
        int inGroundCount = 0;
        for (int index = 0; index < this.GroundcastPositions.Length; ++index)
        {
            Vector3 probePoint = position + rotation * this.GroundcastPositions[index].localPosition;
            RaycastHit hitInfo;
            // Each ray starts BelowGroundTolerance above the probe and reaches
            // PositiveGroundCastDistance below it. For example, with a tolerance of 3, a hit at
            // distance 4 means the ground is 1 unit below the probe, and a hit at 2 means the
            // probe is sunk 1 unit into the ground.
            if (Physics.Raycast(probePoint + Vector3.up * this.BelowGroundTolerance, Vector3.down, out hitInfo, this.PositiveGroundCastDistance + this.BelowGroundTolerance, 2097152))
            {
                if (hitInfo.distance > this.BelowGroundTolerance)
                    ++aboveGroundCount;
                if (hitInfo.distance <= this.BelowGroundTolerance)
                    ++inGroundCount;
            }
        }
        // Needs at least one probe above ground and at least three probes that hit at all; probes
        // that miss count toward neither.
        return aboveGroundCount >= 1 && aboveGroundCount + inGroundCount >= 3 && !this.HasDuplicateRemovalPoint();
    }
}
