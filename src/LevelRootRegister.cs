using UnityEngine;

/// <summary>
/// Sits on the level's root and gives the area players may reach.
/// </summary>
public class LevelRootRegister : MonoBehaviour
{
    public Bounds PlayableLevelBounds = new Bounds(Vector3.zero, new Vector3(4000f, 1000f, 4000f));
}
