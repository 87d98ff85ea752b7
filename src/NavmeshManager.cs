using UnityEngine;

/// <summary>
/// Keeps the pathfinding graph in step with moving level parts such as doors.
/// </summary>
public class NavmeshManager
{
    public static readonly NavmeshManager Instance = new NavmeshManager();

    public void UpdateGraph(Bounds bounds)
    {
        AstarPath.active.UpdateGraphs(bounds);
    }
}
