/*
 * Server torch built on OnOffDeviceServer. It refuses to switch on during the day and sends the
 * user an alert. Its slow tick powers it off once day arrives while it is on.
 */
using Assets.Scripts.Core.AI;

public class FireTorchServer : OnOffDeviceServer
{
    private TimeManager _timeManager;

    public override void Awake()
    {
        base.Awake();
        _timeManager = TimeManager.Instance;
    }

    public override void StartUse(WorldItemInteractServer usedBy)
    {
        if (!_timeManager.GetIsDay())
        {
            base.StartUse(usedBy);
        }
        else
        { 
            AlertManager.Instance.GenericTextNotificationServer("Alerts/Torch Daytime Error", usedBy.Owner);
        }
    }

    public override float SlowUpdate(float tickSizes)
    {
        if (_timeManager.GetIsDay() && IsOn)
        {
            SetPowered(false);
        }
        // Returns 3 on every call, whether or not it switched the torch off.
        return 3;
    }
}
