/*
 * An equality comparer for EConstructionPrefab: == for equality, and the integer value of the
 * member as its hash code.
 */
using System.Collections.Generic;

public class EConstructionPrefabComparer : IEqualityComparer<EConstructionPrefab>
{
    #region Implementation of IEqualityComparer<in EConstructionPrefab>
    public bool Equals(EConstructionPrefab x, EConstructionPrefab y) {
        return x == y;
    }

    public int GetHashCode(EConstructionPrefab obj) {
        return (int)obj;
    }
    #endregion
}
