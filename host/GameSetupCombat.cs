/// <summary>
/// The scene's Combat objects and network prefabs.
/// </summary>
public static partial class GameSetup
{
    private static void BuildCombat()
    {
    }
}
