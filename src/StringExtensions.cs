/// <summary>
/// Replaces each literal backslash followed by n with a real newline character.
/// </summary>
public static class StringExtensions
{

    public static string DestripNewlines(this string s)
    {
        return s.Replace("\\n", "\n");
    }
}
