using UnityEngine;

/// <summary>
/// A square grid laid over the world whose cells number from FirstId up within the 16-bit range of
/// uLink group ids; world (0,0) lies in the middle. Ids below FirstId stay free for the fixed groups
/// (0 every player, 2 the default group).
/// </summary>
public class GridManager16
{
    public const int FirstId = 3;
    public const int Width = 128;
    public const int Height = 255;
    public float CellSize = 64f;

    /// <summary>
    /// The id of a cell; positions off the grid give ids outside 0-32767.
    /// </summary>
    public int GetCellId(Vector3 position)
    {
        int column = Mathf.FloorToInt(position.x / CellSize) + Width / 2;
        int row = Mathf.FloorToInt(position.z / CellSize) + Height / 2;
        if (column < 0 || column >= Width || row < 0 || row >= Height)
        {
            return -1;
        }
        return FirstId + row * Width + column;
    }

    /// <summary>
    /// What to add to a cell id to reach the cell dx columns and dz rows away.
    /// </summary>
    public int GetOffset(int dx, int dz)
    {
        return dx + dz * Width;
    }
}
