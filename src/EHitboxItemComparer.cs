/*
 * Compares EHitboxItem values with ==; EntityStats keys its per-hitbox dictionary with it, hashing
 * by integer.
 */
using System.Collections.Generic;

public class EHitboxItemComparer : IEqualityComparer<EHitboxItem> {

    #region Implementation of IEqualityComparer<in EHitboxItem>
    public bool Equals(EHitboxItem x, EHitboxItem y) {
        return x == y;
    }

    public int GetHashCode(EHitboxItem obj) {
        return (int)obj;
    }
    #endregion

}
