/*
 * Compares EToolTipPanel values with == and hashes each by its integer value, for keyed lookups.
 */
using System.Collections.Generic;

public class EToolTipPanelComparer : IEqualityComparer<EToolTipPanel> {

    #region Implementation of IEqualityComparer<in EToolTipPanel>
    public bool Equals(EToolTipPanel x, EToolTipPanel y) {
        return x == y;
    }

    public int GetHashCode(EToolTipPanel obj) {
        return (int)obj;
    }
    #endregion
}
