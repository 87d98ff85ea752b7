/*
 * An equality comparer for ECharacterMeshBodyPart that compares with == and uses the enum's
 * integer value as the hash code.
 */
using System.Collections.Generic;

public class ECharacterMeshBodyPartComparer : IEqualityComparer<ECharacterMeshBodyPart> {

    #region Implementation of IEqualityComparer<in ECharacterMeshBodyPart>
    public bool Equals(ECharacterMeshBodyPart x, ECharacterMeshBodyPart y) {
        return x == y;
    }

    public int GetHashCode(ECharacterMeshBodyPart obj) {
        return (int)obj;
    }
    #endregion
}
