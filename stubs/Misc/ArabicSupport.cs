// Stand-in for ArabicSupport (right-to-left text fixing); the code only imports the namespace.
namespace ArabicSupport
{
    internal static class Placeholder
    {
    }
}
