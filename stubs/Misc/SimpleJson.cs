// Stand-in for SimpleJson; the code only imports the namespace.
namespace SimpleJson
{
    internal static class Placeholder
    {
    }
}
