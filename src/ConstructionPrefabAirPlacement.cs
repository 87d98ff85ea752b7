/*
 * Validates placement only by rejecting a duplicate removal point, the same test as its base.
 */
using UnityEngine;

public class ConstructionPrefabAirPlacement : ConstructionPrefab
{
    public override bool ValidatePosition(Vector3 position, Quaternion rotation)
    {
        return !this.HasDuplicateRemovalPoint();
    }
}
