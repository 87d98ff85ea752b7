// Stand-in for the A* Pathfinding Project: AstarPath, nearest-node queries and graph updates. No navmesh is built.
using System.Collections.Generic;
using UnityEngine;

public sealed class AstarPath
{
    public static readonly AstarPath active = new AstarPath();

    /// <summary>Every area passed to UpdateGraphs, in order.</summary>
    public readonly List<Bounds> GraphUpdates = new List<Bounds>();

    private AstarPath()
    {
    }

    // Without a graph, the nearest walkable point is the point itself.
    public Pathfinding.NNInfo GetNearest(Vector3 position)
    {
        return new Pathfinding.NNInfo(position);
    }

    public void UpdateGraphs(Bounds bounds)
    {
        GraphUpdates.Add(bounds);
    }
}

namespace Pathfinding
{
    public readonly record struct NNInfo(Vector3 position)
    {
        public static explicit operator Vector3(NNInfo info) => info.position;
    }

    public class Path
    {
    }

    public record struct Int2(int x, int y)
    {
        public static readonly Int2 zero = new Int2(0, 0);
    }
}
