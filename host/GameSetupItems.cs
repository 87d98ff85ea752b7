/// <summary>
/// The scene's Items objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildItems()
    {
    }
}
