using UnityEngine;

/// <summary>
/// Maps world positions to the network groups (grid cells) that players subscribe to around them.
/// </summary>
public class NetworkCullManager : Singleton<NetworkCullManager>
{
    public GridManager16 Grid = new GridManager16();

    public int GetGroupByPosition(Vector3 position)
    {
        return Grid.GetCellId(position);
    }
}
