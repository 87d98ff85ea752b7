namespace Pathfinding
{
    /// <summary>Which heuristic to use in pathfinding</summary>
    public enum Heuristic
    {
        /// <summary>
        /// Manhattan distance.
        /// See: https://en.wikipedia.org/wiki/Manhattan_distance
        /// </summary>
        Manhattan = 0,
        /// <summary>
        /// Diagonal distance.
        /// Diagonal movement is assumed to have the same cost as normal movement.
        /// </summary>
        DiagonalManhattan = 1,
        /// <summary>
        /// True distance if there was an unlimited number of movement directions.
        /// See: https://en.wikipedia.org/wiki/Euclidean_distance
        /// </summary>
        Euclidean = 2,
        /// <summary>
        /// No heuristics.
        /// Setting this to None is equivalent to using the Dijkstra algorithm.
        /// Dijkstra is slower than heuristic algorithms but can sometimes be useful.
        /// </summary>
        None = 3
    }
}
