/*
 * Base window that links the focused player's HUD to a usable world object and its storage,
 * leaving content to subclasses through OnOpen and OnClose. Open notifies the HUD before OnOpen
 * runs and sets IsOpen last; Close clears IsOpen first, then notifies the HUD and OnClose, and
 * finally tells the usable object the interaction ended.
 */
using UnityEngine;

public class InteractionWindowBase : MonoBehaviour, IInteractionWindow
{
    public bool IsOpen { get; private set;}

    public IUsableClient UsableObject;

    protected PlayerHudManager _focusedPlayer;

    private Assets.Scripts.Core.IStorable _targetStorage;

    protected virtual void Awake()
    {
        IsOpen = false;
    }

    public void Open(GameObject target)
    {
        _focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer.GetComponent<PlayerHudManager>();

        IUsableClient usableClient = target.GetComponent<IUsableClient>();

        // Reopening on the same object is ignored; a different object replaces the current one
        // without Close being called.
        if (IsOpen && UsableObject == usableClient)
        {
            return;
        }

        UsableObject = usableClient;

        _targetStorage = target.GetComponentByInterface<Assets.Scripts.Core.IStorable>();

        _focusedPlayer.InteractionWindowOpened(this, _targetStorage);

        OnOpen(target);

        IsOpen = true;
    }

    public void Close()
    {
        if (!IsOpen)
        {
            return;
        }

        IsOpen = false;

        if (_focusedPlayer != null)
        {
            _focusedPlayer.InteractionWindowClosed(this);
        }

        OnClose();

        if (UsableObject != null)
        {
            UsableObject.ClientCloseInteraction();
        }
    }

    public virtual void OnOpen(GameObject target) { }

    public virtual void OnClose() { }
}
