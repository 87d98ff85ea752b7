/*
 * Equates EInteractionVerb values with == and hashes each by its integer value; the UnityEngine
 * import goes unused here.
 */
using System.Collections.Generic;
using UnityEngine;

public class EInteractionVerbComparer : IEqualityComparer<EInteractionVerb> {

    #region Implementation of IEqualityComparer<in EInteractionVerb>
    public bool Equals(EInteractionVerb x, EInteractionVerb y) {
        return x == y;
    }

    public int GetHashCode(EInteractionVerb obj) {
        return (int)obj;
    }
    #endregion

}
