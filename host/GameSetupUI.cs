/// <summary>
/// The scene's UI objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildUI()
    {
    }
}
