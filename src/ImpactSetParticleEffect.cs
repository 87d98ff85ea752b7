using UnityEngine;

/// <summary>
/// A set of particle systems played once at a point.
/// </summary>
public class ImpactSetParticleEffect : MonoBehaviour
{
    public void Trigger(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
        ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].Play();
        }
    }
}
