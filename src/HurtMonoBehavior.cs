using UnityEngine;

public partial class HurtMonoBehavior : uLink.MonoBehaviour
{
    /// <summary>
    /// Starts with this object and walks up through the parents; returns null when no object in the
    /// chain has the component.
    /// </summary>
    public T FindBehaviorInAncestry<T>() where T : MonoBehaviour
    {
        var obj = gameObject;
        T behavior = null;
        while (obj != null && behavior == null)
        {
            behavior = obj.GetComponent<T>();
            obj = obj.transform.parent != null ? obj.transform.parent.gameObject : null;
        }
        return behavior;
    }

    public virtual void SetNetworkVisible(bool isVisible)
    {
        enabled = isVisible;
    }

    /// <summary>
    /// This function is called when the MonoBehaviour will be destroyed when 
    /// the object it is attached to is destroyed.
    /// </summary>
    public virtual void OnDestroy() {}

    public virtual void OnObjectDestroyed()
    {
    }

    public virtual void OnNetInstantiate() {}
}
