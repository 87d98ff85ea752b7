/*
 * On the server, destroys the object over the network once its machine turns off after having been
 * powered at least once, first dropping everything its storage holds. Machine and storage are
 * found by interface on the same object in Awake, and an object that was never powered is left
 * alone.
 */
using Assets.Scripts.Core;
using UnityEngine;
using Network = uLink.Network;

public class DestroyWhenUnpowered : SlowUpdater
{
    private IStorable _inventory;
    private IMachine _machine;
    private bool _firstTick;
    private bool _hasBeenPowered;

    private void Awake()
    {
        _machine = gameObject.GetComponentByInterface<IMachine>();
        _inventory = gameObject.GetComponentByInterface<IStorable>();
    }

    public override void NetworkStart()
    {
        _firstTick = false;
        _hasBeenPowered = false;
    }

    public override float SlowUpdate(float tickSizes)
    {
        // The first tick returns 0 to run again at once, so the power check starts from the second
        // tick.
        if (!_firstTick)
        {
            _firstTick = true;
            return 0f;
        }

        if (!Network.isServer)
        {
            return 1f;
        }

        if (!_machine.GetPowered())
        {
            if (_hasBeenPowered)
            {
                // The storage is optional; without it the object is destroyed with nothing
                // dropped.
                if (_inventory != null)
                {
                    _inventory.DropAll();
                }
                Singleton<NetworkManager>.Instance.NetDestroy(networkView);
                return 5f;
            }
        }
        else
        {
            _hasBeenPowered = true;
        }

        return 1f;
    }
}
