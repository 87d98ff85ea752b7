// Stand-in for Rewired's generated constants (RewiredConsts); the code only imports the namespace.
namespace RewiredConsts
{
    internal static class Placeholder
    {
    }
}
