// Stand-in for NSpeex (Speex voice codec); the code only imports the namespace.
namespace NSpeex
{
    internal static class Placeholder
    {
    }
}
