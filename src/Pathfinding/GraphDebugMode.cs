namespace Pathfinding
{
    /// <summary>Determines how the graph debugger (see debug) colors the graphs</summary>
    public enum GraphDebugMode
    {
        Areas = 0,
        /// <summary>
        /// These follow A* notation: G is the cost so far, H the heuristic, and F = G + H.
        /// </summary>
        G = 1,
        H = 2,
        F = 3,
        Penalty = 4,
        Connections = 5,
        Tags = 6
    }
}
