/// <summary>
/// The scene's World objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildWorld()
    {
    }
}
