/*
 * Compares EBiomePreset values with == and hashes each one by its underlying integer value.
 */
using System.Collections.Generic;

public class EBiomePresetComparer : IEqualityComparer<EBiomePreset> {

    #region Implementation of IEqualityComparer<in EBiomePreset>
    public bool Equals(EBiomePreset x, EBiomePreset y) {
        return x == y;
    }

    public int GetHashCode(EBiomePreset obj) {
        return (int)obj;
    }
    #endregion
}
