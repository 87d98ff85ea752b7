/*
 * An equality comparer for EEntityBinaryEffectType; EntityStats passes it to its binary effect
 * dictionary to compare keys by == and integer hash.
 */
using System.Collections.Generic;

public class EEntityBinaryEffectTypeComparer : IEqualityComparer<EEntityBinaryEffectType> {

    #region Implementation of IEqualityComparer<in EEntityBinaryEffectType>
    public bool Equals(EEntityBinaryEffectType x, EEntityBinaryEffectType y) {
        return x == y;
    }

    public int GetHashCode(EEntityBinaryEffectType obj) {
        return (int)obj;
    }
    #endregion


}
