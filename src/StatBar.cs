using UnityEngine;

/// <summary>
/// A HUD bar for one entity stat. Bars are ordered by Priority, then by Type (StatBarComparer).
/// </summary>
public class StatBar : MonoBehaviour
{
    public int Priority;
    public EEntityFluidEffectType Type;
}
