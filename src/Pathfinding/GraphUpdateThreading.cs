/*
 * UnityThread, SeparateThread or SeparateAndUnityInit threading choice for graph updates.
 */
namespace Pathfinding
{
    public enum GraphUpdateThreading
    {
        UnityThread,
        SeparateThread,
        SeparateAndUnityInit
    }
}
