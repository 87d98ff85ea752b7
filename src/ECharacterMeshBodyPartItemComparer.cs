/*
 * Equates ECharacterMeshBodyPartItem values with == and hashes each by casting it to int, so equal
 * values always share a hash.
 */
using System.Collections.Generic;

public class ECharacterMeshBodyPartItemComparer : IEqualityComparer<ECharacterMeshBodyPartItem> {

    #region Implementation of IEqualityComparer<in ECharacterMeshBodyPartItem>
    public bool Equals(ECharacterMeshBodyPartItem x, ECharacterMeshBodyPartItem y) {
        return x == y;
    }

    public int GetHashCode(ECharacterMeshBodyPartItem obj) {
        return (int)obj;
    }
    #endregion

}
