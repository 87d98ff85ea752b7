using UnityEngine;

/// <summary>
/// The integer cell of a position on a square grid: cell = floor((coordinate + offset) / cellSize)
/// on x and z.
/// </summary>
public struct GridPos
{
    public readonly int X;
    public readonly int Y;

    public GridPos(Vector3 position, Vector2 offset, float cellSize)
        : this(Mathf.FloorToInt((position.x + offset.x) / cellSize), Mathf.FloorToInt((position.z + offset.y) / cellSize))
    {
    }

    public GridPos(int x, int y)
    {
        X = x;
        Y = y;
    }
}
