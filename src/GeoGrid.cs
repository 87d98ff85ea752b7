/*
 * Keeps every registered object in a uid map and, once it has reported a position, in exactly one
 * cell list, with _cellOf recording that cell so a move or removal finds the old list without
 * searching. Register subscribes to PositionChanged. OnPositionChanged then moves the uid between
 * cell lists, and RemoveFromCell takes it out and recycles emptied lists through _pool. RangeCull
 * reads the occupied cells around a point. Only non-empty lists stay in _cells, so every cell
 * RangeCull returns holds at least one uid.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spatial index behind EntityTracker: tracked objects by uid, bucketed in square cells (offset half
/// a cell) and moved between cells whenever they raise PositionChanged.
/// </summary>
public class GeoGrid
{
    private readonly float _cellSize;
    private readonly Vector2 _offset;
    private readonly Dictionary<int, ITrackedObject> _objects = new Dictionary<int, ITrackedObject>();
    private readonly Dictionary<int, GridPos> _cellOf = new Dictionary<int, GridPos>();
    private readonly Dictionary<GridPos, PooledIntList> _cells = new Dictionary<GridPos, PooledIntList>(new GridPosComparerComparer());
    private readonly Stack<PooledIntList> _pool = new Stack<PooledIntList>();
    /// <summary>
    /// Shared result buffer of RangeCull, cleared at the start of every call, so a caller must
    /// finish with one result before culling again.
    /// </summary>
    private readonly List<PooledIntList> _culled = new List<PooledIntList>();
    private int _lastUid;

    public GeoGrid(float cellSize)
    {
        _cellSize = cellSize;
        _offset = new Vector2(cellSize / 2, cellSize / 2);
    }

    /// <summary>
    /// The object gets its cell on its first PositionChanged, which the grid now listens to.
    /// </summary>
    public int Register(ITrackedObject trackedObject)
    {
        // Pre-increment makes the first uid 1, and a grid never hands out the same uid twice.
        int uid = ++_lastUid;
        _objects[uid] = trackedObject;
        trackedObject.PositionChanged += OnPositionChanged;
        return uid;
    }

    public void Deregister(int uid, ITrackedObject trackedObject)
    {
        trackedObject.PositionChanged -= OnPositionChanged;
        RemoveFromCell(uid);
        _objects.Remove(uid);
    }

    public bool UIDExists(int uid)
    {
        return _objects.ContainsKey(uid);
    }

    public ITrackedObject FindByUID(int uid)
    {
        ITrackedObject trackedObject;
        return _objects.TryGetValue(uid, out trackedObject) ? trackedObject : null;
    }

    /// <summary>
    /// The occupied cells within cellRadius cells of the position on x and z. The returned list is
    /// reused by the next call.
    /// </summary>
    public List<PooledIntList> RangeCull(Vector3 position, int cellRadius)
    {
        var centre = new GridPos(position, _offset, _cellSize);
        _culled.Clear();
        // Scans a square of (2r+1) by (2r+1) cells: a radius of 1 checks 9 cells, and a negative
        // radius checks none.
        for (int x = centre.X - cellRadius; x <= centre.X + cellRadius; x++)
        {
            for (int y = centre.Y - cellRadius; y <= centre.Y + cellRadius; y++)
            {
                PooledIntList cell;
                if (_cells.TryGetValue(new GridPos(x, y), out cell))
                {
                    _culled.Add(cell);
                }
            }
        }
        return _culled;
    }

    public void Dispose()
    {
        foreach (var trackedObject in _objects.Values)
        {
            trackedObject.PositionChanged -= OnPositionChanged;
        }
        _objects.Clear();
        _cellOf.Clear();
        _cells.Clear();
        _culled.Clear();
    }

    private void OnPositionChanged(ITrackedObject trackedObject)
    {
        int uid = trackedObject.GetUID();
        // Events from objects not in _objects, such as ones already deregistered, are ignored. The
        // uid is read from the object itself, so it must match the one Register returned.
        if (!_objects.ContainsKey(uid))
        {
            return;
        }
        var pos = new GridPos(trackedObject.GetCachedPosition(), _offset, _cellSize);
        GridPos current;
        // Staying in the same cell needs no list changes, so most small moves end here.
        if (_cellOf.TryGetValue(uid, out current) && current.X == pos.X && current.Y == pos.Y)
        {
            return;
        }
        RemoveFromCell(uid);
        PooledIntList cell;
        if (!_cells.TryGetValue(pos, out cell))
        {
            // A pooled list is empty, because RemoveFromCell pushes a list only after its count
            // drops to zero.
            cell = _pool.Count > 0 ? _pool.Pop() : new PooledIntList();
            _cells[pos] = cell;
        }
        cell.Add(uid);
        _cellOf[uid] = pos;
    }

    private void RemoveFromCell(int uid)
    {
        GridPos pos;
        if (!_cellOf.TryGetValue(uid, out pos))
        {
            return;
        }
        _cellOf.Remove(uid);
        // _cellOf and _cells change together, so a uid with a recorded cell always has a list
        // under that key.
        var cell = _cells[pos];
        cell.Remove(uid);
        if (cell.Count == 0)
        {
            _cells.Remove(pos);
            _pool.Push(cell);
        }
    }
}
