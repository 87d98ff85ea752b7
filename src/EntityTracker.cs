/*
 * Keeps a spatial grid of tracked objects and answers range queries around a position. Start
 * builds a GeoGrid sized by CellSize, and Reinitalize disposes and rebuilds it, so Register and
 * queries need Start to have run first. Range queries turn a world range into a cell radius,
 * gather candidate IDs from the grid, then look each one up, skip missing or dead objects and
 * measure the exact distance. The sorted and unsorted queries return shared buffers that the next
 * call of the same query refills and that Deregister empties.
 */
using System.Collections.Generic;
using uLink;
using UnityEngine;

using KVPList = System.Collections.Generic.List<
    System.Collections.Generic.KeyValuePair<float, ITrackedObject>>;
using IntList = System.Collections.Generic.List<PooledIntList>;

public class EntityTracker : Singleton<EntityTracker>
{

    private GeoGrid _geoGrid;

    public float CellSize = 50;

    /// <summary>
    /// Half a cell on each axis, e.g. CellSize 50 gives (25, 25); passed to GridPos in GetGridPos.
    /// </summary>
    public Vector2 Offset
    {
        get { return new Vector2(CellSize/2, CellSize / 2); }
    }

    private void Start()
    {
        Reinitalize();
    }

    public void Reinitalize()
    {
        if (_geoGrid != null) _geoGrid.Dispose();
        _geoGrid = new GeoGrid(CellSize);
    }

    /// <summary>
    /// Returns the grid's candidate ID lists without a distance check. Cell radius is ceil(range /
    /// CellSize), e.g. range 120 with CellSize 50 gives 3. IDs are not checked against the grid.
    /// </summary>
    public IntList GetNearestNeighboursRaw(Vector3 position, float range)
    {
        return _geoGrid.RangeCull(position, Mathf.CeilToInt(range/CellSize));
    }

    /// <summary>
    /// Reused by every GetNearestNeighbours call; callers must copy the list if they need it after
    /// the next call.
    /// </summary>
    private readonly KVPList _sortBuffer = new KVPList();
    public bool IsDebug;

    /// <summary>
    /// Culls one ring wider than the raw query, e.g. range 120 gives radius 4. Keeps objects
    /// strictly closer than range, paired with their distance, then sorts with _comparer.
    /// </summary>
    public KVPList GetNearestNeighbours(Vector3 position, float range)
    {
        var culled = _geoGrid.RangeCull(position, Mathf.CeilToInt(range / CellSize) + 1);
        _sortBuffer.Clear();
        for (int x = 0; x < culled.Count; x++)
        {
            for (int i = 0; i < culled[x].Count; i++)
            {
                if (!_geoGrid.UIDExists(culled[x][i])) continue;
                var obj = _geoGrid.FindByUID(culled[x][i]);
                // The Equals(null) test also drops objects that compare equal to null through
                // their own Equals, as destroyed Unity objects do.
                if (obj == null || obj.Equals(null)) continue;
                if (obj.GetGameObject() == null) continue;
                var d = Vector3.Distance(position, obj.GetCachedPosition());
                if (d < range)
                {
                    _sortBuffer.Add(new KeyValuePair<float, ITrackedObject>(d, obj));
                }
            }
        }
        _sortBuffer.Sort(_comparer);
        return _sortBuffer;
    }

    readonly List<ITrackedObject> _unSortedBuffer = new List<ITrackedObject>(); 

    /// <summary>
    /// Same filtering as GetNearestNeighbours, but the range test is inclusive (d &lt;= range) and
    /// there is no sort.
    /// </summary>
    public List<ITrackedObject> GetNearestNeighboursUnsorted(Vector3 position, float range)
    {
        var culled = _geoGrid.RangeCull(position, Mathf.CeilToInt(range / CellSize) + 1);
        _unSortedBuffer.Clear();
        for (int x = 0; x < culled.Count; x++)
        {
            for (int i = 0; i < culled[x].Count; i++)
            {
                if (!_geoGrid.UIDExists(culled[x][i])) continue;
                var obj = _geoGrid.FindByUID(culled[x][i]);
                if (obj == null || obj.Equals(null)) continue;
                if (obj.GetGameObject() == null) continue;
                var d = Vector3.Distance(position, obj.GetCachedPosition());
                if (d <= range)
                {
                    _unSortedBuffer.Add(obj);
                }
            }
        }
        return _unSortedBuffer;
    }

    private DuplicateKeyComparer _comparer = new DuplicateKeyComparer();

    public int Register(ITrackedObject trackedObject)
    {
        return _geoGrid.Register(trackedObject);
    }

    /// <summary>
    /// Both shared buffers are cleared, so any list handed out by an earlier query is empty
    /// afterwards.
    /// </summary>
    public void Deregister(int trackedId, ITrackedObject trackedObject)
    {
        if (_geoGrid != null) _geoGrid.Deregister(trackedId, trackedObject);
        _unSortedBuffer.Clear();
        _sortBuffer.Clear();
    }

    public ITrackedObject GetObjectByUID(int uid)
    {
        return _geoGrid.FindByUID(uid);
    }

    /// <summary>
    /// Returns null when the found object is not a T.
    /// </summary>
    public T GetObjectByUID<T>(int uid) where T : class, ITrackedObject
    {
        var obj = _geoGrid.FindByUID(uid);
        if (obj is T)
        {
            return (T) obj;
        }
        return null;
    }

    public GridPos GetGridPos(Vector3 position)
    {
        return new GridPos(position, Offset, CellSize);
    }
}
