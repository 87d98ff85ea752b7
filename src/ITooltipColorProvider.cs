/*
 * Supplies one color value for an item's tooltip display.
 */
using UnityEngine;

public interface ITooltipColorProvider
{
    Color GetColor();
}
