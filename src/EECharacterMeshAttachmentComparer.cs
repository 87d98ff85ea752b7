/*
 * Compares ECharacterMeshAttachment values with == and hashes by integer value, despite the
 * doubled E in the class name.
 */
using System.Collections.Generic;

public class EECharacterMeshAttachmentComparer : IEqualityComparer<ECharacterMeshAttachment> {

    #region Implementation of IEqualityComparer<in ECharacterMeshAttachment>
    public bool Equals(ECharacterMeshAttachment x, ECharacterMeshAttachment y) {
        return x == y;
    }

    public int GetHashCode(ECharacterMeshAttachment obj) {
        return (int)obj;
    }
    #endregion
}
