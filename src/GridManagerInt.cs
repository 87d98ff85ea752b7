using UnityEngine;

/// <summary>
/// A square grid of UNSIGNED_GRID_MAX cells a side, centred on the world origin; cells are numbered
/// row by row from the -x, -z corner.
/// </summary>
public class GridManagerInt
{
    public readonly int UNSIGNED_GRID_MAX;
    public readonly int UNSIGNED_GRID_MAX_SQUARED;
    public readonly float CellSize;

    public GridManagerInt(int cellsPerSide, float cellSize)
    {
        UNSIGNED_GRID_MAX = cellsPerSide;
        UNSIGNED_GRID_MAX_SQUARED = cellsPerSide * cellsPerSide;
        CellSize = cellSize;
    }

    private float Origin
    {
        get { return -UNSIGNED_GRID_MAX * CellSize / 2f; }
    }

    public Vector2 GetCellCenter(int index)
    {
        int x = index % UNSIGNED_GRID_MAX;
        int y = index / UNSIGNED_GRID_MAX;
        return new Vector2(Origin + (x + 0.5f) * CellSize, Origin + (y + 0.5f) * CellSize);
    }

    /// <summary>
    /// Positions off the grid give the nearest edge cell.
    /// </summary>
    public int GetCellIndex(Vector2 position)
    {
        int x = Mathf.Clamp(Mathf.FloorToInt((position.x - Origin) / CellSize), 0, UNSIGNED_GRID_MAX - 1);
        int y = Mathf.Clamp(Mathf.FloorToInt((position.y - Origin) / CellSize), 0, UNSIGNED_GRID_MAX - 1);
        return y * UNSIGNED_GRID_MAX + x;
    }
}
