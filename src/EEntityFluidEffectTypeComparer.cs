/*
 * An equality comparer for EEntityFluidEffectType; EntityStats uses it for its fluid effect
 * dictionaries, comparing with == and hashing by integer value.
 */
using System.Collections.Generic;

public class EEntityFluidEffectTypeComparer : IEqualityComparer<EEntityFluidEffectType> {

    #region Implementation of IEqualityComparer<in EEntityFluidEffectType>
    public bool Equals(EEntityFluidEffectType x, EEntityFluidEffectType y) {
        return x == y;
    }

    public int GetHashCode(EEntityFluidEffectType obj) {
        return (int)obj;
    }
    #endregion

}
