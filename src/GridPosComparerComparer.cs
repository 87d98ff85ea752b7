/*
 * Equates GridPos by X and Y, hashing as (23*37+X)*37+Y. For example, (1,2) gives 852*37+2 =
 * 31526.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridPosComparerComparer : IEqualityComparer<GridPos> {

    #region Implementation of IEqualityComparer<in GridPos>
    public bool Equals(GridPos x, GridPos y) {
        return x.X == y.X && x.Y==y.Y;
    }

    public int GetHashCode(GridPos obj) {
        int hash = 23;
        hash = hash * 37 + obj.X;
        hash = hash * 37 + obj.Y;
        return hash;
    }
    #endregion

}
