using UnityEngine;

/// <summary>
/// Server counterpart of UsableRedirectClient. It forwards touch, permission, position and hold
/// queries to the IUsable found in Awake.
/// </summary>
public class UsableRedirectServer : RefTrackedBehavior<UsableRedirectServer>, IUsable
{
    public GameObject Target;

    private IUsable _usableTarget;

    public void Awake()
    {
        // Check for a target first.
        // NOTE: UsableRedirectServer is an anti-pattern. Consider refactoring your code 

        //       to avoid using multiple UsableRedirects to one target 

        //       component to avoid redundant loops.
        if (Target != null)
        {
            _usableTarget = Target.GetComponentByInterface<IUsable>();
        }
        else
        {
            // With no Target set, the nearest ancestor implementing IUsable is used.
            // Searched from the parent: the search includes the object itself, where it would
            // find this redirect.
            _usableTarget = transform.parent?.GetComponentByInterfaceInAncestors<IUsable>();
        }

        // Another redirect is never kept as the target.
        if (_usableTarget is UsableRedirectServer)
        {
            _usableTarget = null;
        }

    }

    public void StartTouch(WorldItemInteractServer usedBy)
    {
        _usableTarget.StartTouch(usedBy);
    }

    public void EndTouch(WorldItemInteractServer usedBy)
    {
        _usableTarget.EndTouch(usedBy);
    }

    public bool IsAllowed(WorldItemInteractServer player)
    {
        return _usableTarget.IsAllowed(player);
    }

    public Vector3 GetPosition()
    {
        return _usableTarget.GetPosition();
    }

    public bool HoldToUse()
    {
        return _usableTarget.HoldToUse();
    }

}
