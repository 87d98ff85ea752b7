/*
 * An equality comparer for ESlotType: == decides equality, and the integer value is the hash code.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

public class ESlotTypeComparer : IEqualityComparer<ESlotType> {

    #region Implementation of IEqualityComparer<in ESlotType>
    public bool Equals(ESlotType x, ESlotType y) {
        return x == y;
    }

    public int GetHashCode(ESlotType obj) {
        return (int)obj;
    }
    #endregion

}
