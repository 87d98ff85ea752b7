using UnityEngine;

/// <summary>
/// A one-shot audio source from GameObjectPool; it deactivates itself, and so returns to the
/// pool, once Time.time passes DestroyAfterTime.
/// </summary>
public class PooledAudioSource : MonoBehaviour
{
    public float DestroyAfterTime;

    private void Update()
    {
        if (Time.time >= DestroyAfterTime)
        {
            gameObject.SetActive(false);
        }
    }
}
