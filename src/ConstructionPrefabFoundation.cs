using UnityEngine;

public class ConstructionPrefabFoundation : ConstructionPrefab
{
    public Transform[] GroundcastPositions;
    public float PositiveGroundCastDistance;
    public float BelowGroundTolerance = 3f;

    public override bool ValidatePosition(Vector3 position, Quaternion rotation)
    {
        int num1 = 0;
        int num2 = 0;
        for (int index = 0; index < this.GroundcastPositions.Length; ++index)
        {
            Vector3 origin = position + rotation * this.GroundcastPositions[index].localPosition;
            RaycastHit hitInfo;
            if (Physics.Raycast(origin + Vector3.up * this.BelowGroundTolerance, Vector3.down, out hitInfo, this.PositiveGroundCastDistance + this.BelowGroundTolerance, 2097152))
            {
                if ((double) hitInfo.distance > (double) this.BelowGroundTolerance)
                    ++num1;
                if ((double) hitInfo.distance <= (double) this.BelowGroundTolerance)
                    ++num2;
            }
        }
        return num1 >= 1 && num1 + num2 >= 3 && !this.HasDuplicateRemovalPoint();
    }
}
