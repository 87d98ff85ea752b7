/*
 * Orders float-keyed pairs by descending key, largest first. Equal keys compare as 0, and the
 * tracked object is never examined.
 */
using System.Collections.Generic;
using UnityEngine;

public class DuplicateKeyComparer : IComparer<KeyValuePair<float, ITrackedObject>> {

    #region Implementation of IComparer<in KeyValuePair<float,ITrackedObject>>

    public int Compare(KeyValuePair<float, ITrackedObject> x, KeyValuePair<float, ITrackedObject> y) {
        if (x.Key < y.Key)
            return 1;
        else if (x.Key > y.Key)
            return -1;
        return 0;
    }
    #endregion
}
