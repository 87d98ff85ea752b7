/*
 * Usable device that only supplies fixed tooltip text; it reports no interface, and its use
 * callbacks do nothing.
 */
using UnityEngine;

public class TextTooltipUsable : BaseUsableDevice, IUsable
{

    public string ToolTipText;
    public Material HighlightMaterial;
    public MeshRenderer ObjectToHighlight;
    public Material DefaultMaterial;

    public void Start()
    {
        // Takes the renderer's shared material at start as the default, overwriting any value set
        // in the inspector.
        DefaultMaterial = ObjectToHighlight.sharedMaterial;
    }

    public string GetDisplayText()
    {
        return ToolTipText;
    }

    public bool HasInterface()
    {
        return false;
    }

    public void StartUse(WorldItemInteractServer usedBy)
    {
    }

    public void EndUse(WorldItemInteractServer usedBy)
    {
    }

}
