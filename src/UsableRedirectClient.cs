using UnityEngine;

/// <summary>
/// Forwards every client-side usable call to another IUsableClient, so this object can stand in for
/// its owner.
/// </summary>
public class UsableRedirectClient : MonoBehaviour, IUsableClient
{
    public GameObject Target;

    private IUsableClient _usableTarget;

    public void Awake()
    {
        // Check for a target first.
        // NOTE: UsableRedirectClient is an anti-pattern. Consider refactoring your code 

        //       to avoid using multiple UsableRedirects to one target 

        //       component to avoid redundant loops.
        if (Target != null)
        {
            _usableTarget = Target.GetComponentByInterface<IUsableClient>();
        }
        else
        {
            // With no Target set, the nearest ancestor implementing IUsableClient is used.
            // Searched from the parent: the search includes the object itself, where it would
            // find this redirect.
            _usableTarget = transform.parent?.GetComponentByInterfaceInAncestors<IUsableClient>();
        }

        // Another redirect is never kept as the target, so forwarding is at most one hop.
        if (_usableTarget is UsableRedirectClient)
        {
            _usableTarget = null;
        }

    }

    public InteractionDisplayData GetDisplayData()
    {
        return _usableTarget.GetDisplayData();
    }

    public void StartTouchClient()
    {
        _usableTarget.StartTouchClient();
    }

    public void EndTouchClient()
    {
        _usableTarget.EndTouchClient();
    }

    public void StartUse(WorldItemInteractClient usedBy)
    {
        _usableTarget.StartUse(usedBy);
    }

    public void EndUse(WorldItemInteractClient usedBy)
    {
        _usableTarget.EndUse(usedBy);
    }

    public Vector3 GetPosition()
    {
        return _usableTarget.GetPosition();
    }

    public bool HoldToUse()
    {
        return _usableTarget.HoldToUse();
    }

    public void ClientCloseInteraction()
    {
        _usableTarget.ClientCloseInteraction();
    }

    public bool IsActive()
    {
        return _usableTarget.IsActive();
    }

}
