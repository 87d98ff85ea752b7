// Stand-in for the A* Pathfinding Project: AstarPath, nearest-node queries and graph updates. No navmesh is built.
using System;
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
    public struct NNInfo
    {
        public readonly Vector3 position;

        public NNInfo(Vector3 position)
        {
            this.position = position;
        }

        public static explicit operator Vector3(NNInfo info)
        {
            return info.position;
        }
    }

    public class Path
    {
    }

    public struct Int2 : IEquatable<Int2>
    {
        public static readonly Int2 zero = new Int2(0, 0);

        public int x;
        public int y;

        public Int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(Int2 other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object obj)
        {
            return obj is Int2 other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public static bool operator ==(Int2 a, Int2 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Int2 a, Int2 b)
        {
            return !a.Equals(b);
        }
    }
}
