/*
 * Compares EPooledObjectType values with == and hashes them by casting to int, so no boxing is
 * needed for hashing.
 */
using System.Collections.Generic;

public class EPooledObjectTypeComparer : IEqualityComparer<EPooledObjectType> {

    #region Implementation of IEqualityComparer<in EPooledObjectType>
    public bool Equals(EPooledObjectType x, EPooledObjectType y) {
        return x == y;
    }

    public int GetHashCode(EPooledObjectType obj) {
        return (int)obj;
    }
    #endregion
}
