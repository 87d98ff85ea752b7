/*
 * An equality comparer for EVehicleAttachment: members are equal under ==, and the hash is the
 * member's integer value.
 */
using System.Collections.Generic;

public class EVehicleAttachmentComparer : IEqualityComparer<EVehicleAttachment> {

    #region Implementation of IEqualityComparer<in EVehicleAttachment>
    public bool Equals(EVehicleAttachment x, EVehicleAttachment y) {
        return x == y;
    }

    public int GetHashCode(EVehicleAttachment obj) {
        return (int)obj;
    }
    #endregion
}
