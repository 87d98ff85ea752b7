using System.Collections.Generic;
using UnityEngine;

public class StatBarComparer : IComparer<StatBar> {
    #region Implementation of IComparer<in StatBar>

    /// <summary>
    /// Priority ascending, then Type ascending. When both Priority and Type match, the result is
    /// 0.
    /// </summary>
    public int Compare(StatBar x, StatBar y) {
        if (x.Priority < y.Priority)
            return -1;
        if (x.Priority > y.Priority)
            return 1;
        if (x.Type > y.Type)
            return 1;
        if (x.Type < y.Type)
            return -1;
        return 0;
    }
    #endregion
}
