/*
 * Sends the open and close visual RPCs once per group of users. The first begin sends the open
 * visual, and an end sends the close visual only once the use set is empty. AU, AEU and EndTouch
 * update _currentlyUsing before calling these hooks, so a Count of zero means the last user just
 * left. Neither override calls the base, so OnBeginUseEvent and OnEndUseEvent listeners are not
 * raised.
 */
using Assets.Scripts.Core.UserInterface.Elements;
using UnityEngine;

public class GenericDeviceUsableInterfaceServer : BaseUsableDevice, IUsable
{
    private bool _alreadyUsing;
    public bool HasOpenAnimation;
    public override void OnBeginUse(WorldItemInteractServer player)
    {
        if (!_alreadyUsing)
        {
            if (HasOpenAnimation)
            {
                this.RPC("StartUseClientVisual", uLink.RPCMode.Others);
            }
            _alreadyUsing = true;
        }
    }

    public override void OnEndUse(WorldItemInteractServer player)
    {
        if (_alreadyUsing && _currentlyUsing.Count == 0)
        {
            if (HasOpenAnimation)
            {
                this.RPC("EndUseClientVisual", uLink.RPCMode.Others);
            }
            _alreadyUsing = false;
        }
    }
}
