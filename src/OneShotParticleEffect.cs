using UnityEngine;

/// <summary>
/// Impact particles played in one burst: the effect moves to the hit and restarts every particle
/// system under it.
/// </summary>
public class OneShotParticleEffect : MonoBehaviour
{
    public void Trigger(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
        var systems = GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].Play();
        }
    }
}
