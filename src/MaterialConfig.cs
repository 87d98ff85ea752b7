using UnityEngine;

/// <summary>
/// Surface settings of an object and its children: the material picks impact and footstep sounds
/// and puffs, and MinableEffect is the stat a tool mines from it (a good hit for a tool set to it).
/// </summary>
public class MaterialConfig : MonoBehaviour
{
    public EMaterialType Material;
    public EEntityFluidEffectType MinableEffect;
}
