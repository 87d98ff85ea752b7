/*
 * Equates ESoundGroupType values with == and uses each member's integer value as its hash code.
 */
using System.Collections.Generic;

public class ESoundGroupTypeComparer : IEqualityComparer<ESoundGroupType> {
    #region Implementation of IEqualityComparer<in ESoundGroupType>

    public bool Equals(ESoundGroupType x, ESoundGroupType y)
    {
        return x == y;
    }

    public int GetHashCode(ESoundGroupType obj)
    {
        return (int)obj;
    }
    #endregion
}
