using UnityEngine;

/// <summary>
/// Base of the scene managers: one live instance per type, reached through Instance. The instance
/// registers itself in Awake; before that, Instance looks it up in the scene.
/// </summary>
public class Singleton<T> : HurtMonoBehavior where T : MonoBehaviour
{
    private static T _instance;
    private static bool _isQuitting;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a replacement is looked up.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    public static bool HasInstance()
    {
        return Instance != null;
    }

    /// <summary>
    /// True once the registered instance has been destroyed, which happens when the game shuts
    /// down; a new instance clears it.
    /// </summary>
    public static bool IsQuitting()
    {
        return _isQuitting;
    }

    public virtual void Awake()
    {
        _instance = this as T;
        _isQuitting = false;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (ReferenceEquals(_instance, this))
        {
            _instance = null;
            _isQuitting = true;
        }
    }
}
