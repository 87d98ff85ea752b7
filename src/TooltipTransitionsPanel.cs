/*
 * Lists each resource transition that has a description as "(T) description" on its own line and
 * skips transitions with empty descriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TooltipTransitionsPanel : TooltipPanelBase
{
    public Text TransitionsText;
    public override EToolTipPanel GetPanelType()
    {
        return EToolTipPanel.TransitionsPanel;
    }

    public override void SetItem(ItemInstance instance)
    {
        List<EntityStatResourceTransition> entityStatResourceTransitions = instance.Item.ResourceTransitions;
        string transitionsText = string.Empty;

        for (int i = 0; i < entityStatResourceTransitions.Count; i++)
        {
            if (!string.IsNullOrEmpty(entityStatResourceTransitions[i].Description))
            {
                // Every line ends with a newline, so the text has a trailing line break; with no
                // described transitions, the text is empty.
                transitionsText += "(T) " + entityStatResourceTransitions[i].Description + "\n";
            }
        }

        TransitionsText.text = transitionsText;
    }
}
