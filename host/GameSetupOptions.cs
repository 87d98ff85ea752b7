/// <summary>
/// The scene's Options objects.
/// </summary>
public static partial class GameSetup
{
    private static void BuildOptions()
    {
    }
}
