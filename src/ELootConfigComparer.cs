/*
 * An equality comparer for ELootConfig that tests with == and returns the member's integer value
 * as its hash.
 */
using Meldatec.Loot;
using System.Collections.Generic;

public class ELootConfigComparer : IEqualityComparer<ELootConfig> {

    #region Implementation of IEqualityComparer<in ELootConfig>
    public bool Equals(ELootConfig x, ELootConfig y) {
        return x == y;
    }

    public int GetHashCode(ELootConfig obj) {
        return (int)obj;
    }
    #endregion

}
