using System.Collections.Generic;

/// <summary>
/// The uids in one GeoGrid cell; emptied lists go back to the grid's pool.
/// </summary>
public class PooledIntList : List<int>
{
}
