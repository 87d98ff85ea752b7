/*
 * An equality comparer for EStructureAttachmentPointType that compares members with == and hashes
 * each one by its integer value.
 */
using System.Collections.Generic;

public class EStructureAttachmentPointTypeComparer : IEqualityComparer<EStructureAttachmentPointType> {
    #region Implementation of IEqualityComparer<in EStructureAttachmentPointType>
    public bool Equals(EStructureAttachmentPointType x, EStructureAttachmentPointType y) {
        return x==y;
    }

    public int GetHashCode(EStructureAttachmentPointType obj) {
        return (int)obj;
    }
    #endregion
}
