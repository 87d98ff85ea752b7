/*
 * Given a path and current position, returns the next target points as an array.
 */
using UnityEngine;

namespace Pathfinding
{
    public delegate Vector3[] GetNextTargetDelegate(Path p, Vector3 currentPosition);
}
