/// <summary>
/// The player's own crafting bench. Its RPCs reach it through PlayerServerRPCRouter, and the
/// crafted items go into the player's storage.
/// </summary>
public class WorkbenchLocal : Workbench
{
    public override void Awake()
    {
        IsLocal = true;
        base.Awake();
    }
}
