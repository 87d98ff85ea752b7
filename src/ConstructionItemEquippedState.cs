using Assets.Scripts.Core;

/// <summary>
/// The state of an equipped construction item: the ghost being placed and the menu selection.
/// </summary>
public class ConstructionItemEquippedState : ItemBaseEquippedState
{
    public IStorable Storage;
    public ConstructionBrowserWindow BrowserWindow;
    public bool OpenSelectionWindowLastState;
    public ConstructionPrefab GhostObject;
    public int LocalAttachmentIndex;
    public bool LastSecondary;
    public EConstructionPrefab CurrentConstructionItem;
}
