/*
 * Equates EEmoteType values with == and returns each value's integer form as its hash code.
 */
using System.Collections.Generic;
public class EEmoteTypeComparer : IEqualityComparer<EEmoteType> {
    #region Implementation of IEqualityComparer<in EEmoteType>
    public bool Equals(EEmoteType x, EEmoteType y) {
        return x == y;
    }

    public int GetHashCode(EEmoteType obj) {
        return (int)obj;
    }
    #endregion
}
