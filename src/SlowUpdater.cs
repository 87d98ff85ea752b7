/// <summary>
/// Registers itself with the LoadBalancer singleton on Start or network instantiation, and
/// deregisters on StopSlowUpdate, network destroy or destroy. IsRegistered keeps it from
/// registering twice. Subclasses override SlowUpdate and NetworkStart, and ThinksPerSecond is
/// exposed through GetThinksPerSecond.
/// </summary>
public class SlowUpdater : HurtMonoBehavior, ISlowUpdatable
{
    private bool IsRegistered;
    public float ThinksPerSecond = 1f;

    public void TryRegister()
    {
        if (!IsRegistered)
        {
            Singleton<LoadBalancer>.Instance.RegisterItem(this);
            IsRegistered = true;
        }
    }

    public void TryUnRegister()
    {
        // If the LoadBalancer singleton no longer exists, nothing is deregistered and IsRegistered
        // stays true.
        if (IsRegistered && Singleton<LoadBalancer>.HasInstance())
        {
            Singleton<LoadBalancer>.Instance.DeRegisterItem(this);
            IsRegistered = false;
        }
    }

    public virtual void Start()
    {
        TryRegister();
    }

    public virtual void OnNetInstantiate()
    {
        TryRegister();
        NetworkStart();
    }

    public virtual void NetworkStart() { }

    public void StopSlowUpdate()
    {
        TryUnRegister();
    }

    public float GetThinksPerSecond()
    {
        return ThinksPerSecond;
    }

    public virtual float SlowUpdate(float tickSizes)
    {
        // The base implementation does nothing and returns 0.
        return 0f;
    }

    public HurtMonoBehavior GetBehavior()
    {
        return this;
    }

    public virtual void OnNetDestroy()
    {
        TryUnRegister();
    }

    public virtual void OnDestroy()
    {
        TryUnRegister();
    }
}
