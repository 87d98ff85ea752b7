/// <summary>
/// A part of a networked entity that its entity manager simulates tick by tick. A network
/// (re)start finds the manager and runs NetworkStart.
/// </summary>
public class NetworkEntityComponentBase : HurtMonoBehavior
{
    protected NetworkEntityManagerBase networkManager;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        // Set here as well, since not every override of NetworkStart calls the base.
        networkManager = GetComponent<NetworkEntityManagerBase>();
        NetworkStart();
    }

    protected virtual void NetworkStart()
    {
        networkManager = GetComponent<NetworkEntityManagerBase>();
    }
}
