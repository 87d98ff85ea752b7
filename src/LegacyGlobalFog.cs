using UnityEngine;

/// <summary>
/// Camera image effect for distance and height fog; it holds the settings the sky effects give it.
/// </summary>
public class LegacyGlobalFog : MonoBehaviour
{
    public Color FogColor = Color.white;
    public bool UseRadialDistance;
    public bool distanceFog = true;
    public bool heightFog = true;
    public float startDistance;
    public float height = 1f;
    public float heightDensity = 2f;
}
