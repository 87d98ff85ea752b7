using UnityEngine;

/// <summary>
/// Shared waits for coroutines, so that a loop does not allocate a new one each pass.
/// </summary>
public static class SlowUpdateConst
{
    public static readonly WaitForSeconds Wait1s = new WaitForSeconds(1f);
    public static readonly WaitForSeconds WaitOneTenth = new WaitForSeconds(0.1f);
}
