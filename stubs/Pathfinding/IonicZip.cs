// Stand-in for the Ionic.Zip bundled with A* Pathfinding (Pathfinding.Ionic.Zip); the code only imports the namespace.
namespace Pathfinding.Ionic.Zip
{
    internal static class Placeholder
    {
    }
}
