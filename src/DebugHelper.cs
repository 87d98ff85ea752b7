/// <summary>
/// Sends text to the InstantDebug slot at the given index, but only when that singleton exists and
/// the build is not headless.
/// </summary>
public static class DebugHelper
    {
        public static void Dump(this string text, int index = 0, DebugLoggingLevel level = DebugLoggingLevel.Debug)
        {
            if (Singleton<InstantDebug>.HasInstance() && !Singleton<GameManager>.Instance.HeadlessBuild)
            {
                Singleton<InstantDebug>.Instance.SetData(index, text, level);
            }
        }
    }
