using UnityEngine;

/// <summary>
/// Component lookups by interface type and along the parent chain.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// The first component that implements T, or null.
    /// </summary>
    public static T GetComponentByInterface<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponent(typeof(T)) as T;
    }

    public static T GetComponentByInterface<T>(this Component component) where T : class
    {
        return component.gameObject.GetComponentByInterface<T>();
    }

    public static Component[] GetComponentsByInterface<T>(this Component component) where T : class
    {
        return component.GetComponents(typeof(T));
    }

    public static T[] GetComponentsByInterfaceInChildren<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponentsInChildren<T>();
    }

    /// <summary>
    /// Searches this object first, then each parent in turn.
    /// </summary>
    public static T GetComponentByInterfaceInAncestors<T>(this Transform transform) where T : class
    {
        for (Transform current = transform; current != null; current = current.parent)
        {
            T found = current.GetComponent(typeof(T)) as T;
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T GetComponentInAncestors<T>(this Transform transform) where T : class
    {
        return transform.GetComponentByInterfaceInAncestors<T>();
    }

    /// <summary>
    /// Like GetComponentInChildren, but inactive children are searched too.
    /// </summary>
    public static T GetComponentInChildrenDisabled<T>(this Transform transform)
    {
        return transform.GetComponentInChildren<T>(true);
    }

    /// <summary>
    /// True for null and for an engine object that has been destroyed behind an interface
    /// reference, which a plain null test misses.
    /// </summary>
    public static bool IsNullOrDestroyed(this object value)
    {
        return value == null || (value is Object engineObject && engineObject == null);
    }

    public static string CleanUp(this string text)
    {
        return LocalizationUtilities.CleanUp(text);
    }
}
