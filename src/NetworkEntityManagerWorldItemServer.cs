/*
 * Runs a server-side rigidbody entity on its own tick clock and sends its movement to other peers.
 * FixedUpdate does one Tick and then one SendProxyUpdate every (_fixedUpdateSkip + 1) physics
 * steps. Tick advances EntityTime, applies queued events and steps the movement component.
 * SendProxyUpdate then sends either a frequent unbuffered "P" update or a buffered "R" rest
 * update. Other peers learn the proxy rate from a buffered "CUR" RPC, which is sent again whenever
 * ProxyTicksPerUpdate changes.
 */
using uLink;
using UnityEngine;

public class NetworkEntityManagerWorldItemServer : NetworkEntityManagerBase
{
    private NetMovementServerRigidBody _movement;
    public int ProxyTicksPerUpdate = 3;

    private int _proxyTicksPerUpdateLast = 1;
    private int _proxyLastUpdateTime = 0;

    public int _fixedUpdateSkip = 0;
    private int _fixedUpdateSkipsLeft = 0;
    public void Awake()
    {
        _movement = GetComponent<NetMovementServerRigidBody>();
        // Physics steps per tick, minus one. For example, a TickSize of 0.06 with a fixedDeltaTime
        // of 0.02 gives 3 - 1 = 2, so two FixedUpdate calls are skipped between ticks.
        _fixedUpdateSkip = Mathf.RoundToInt(TickSize / Time.fixedDeltaTime) - 1;
    }

    protected override void NetworkStart()
    {
        base.NetworkStart();
        ChangeProxyUpdateRate();
        _proxyLastUpdateTime = 0;
    }

    private void ChangeProxyUpdateRate()
    {
        // The old buffered call is removed first, so only the newest rate stays in the buffer for
        // peers that join later.
        RemoveRPCsByName("CUR");
        RPC("CUR", uLink.RPCMode.OthersExceptOwnerBuffered, ProxyTicksPerUpdate);
        _proxyTicksPerUpdateLast = ProxyTicksPerUpdate;
    }

    public void Update()
    {
    }

    public void FixedUpdate()
    {
        if (_fixedUpdateSkipsLeft <= 0)
        {
            Tick();
            SendProxyUpdate();
            _fixedUpdateSkipsLeft = _fixedUpdateSkip;
        }
        else
        {
            _fixedUpdateSkipsLeft--;
        }
    }

    public override void NetworkUpdate(double amount)
    {

    }

    public override void Tick()
    {
        // A change to the public ProxyTicksPerUpdate field is announced at the start of the next
        // tick.
        if (ProxyTicksPerUpdate != _proxyTicksPerUpdateLast) { ChangeProxyUpdateRate(); }
        EntityTime++;
        ApplyEvents(EntityTime, EEventExecutionSource.StandardTickProxy);
        _movement.Tick(TickSize);
    }

    private void SendProxyUpdate()
    {
        // Throttle for both update kinds. With ProxyTicksPerUpdate 3 and the last proxy update at
        // tick 10, nothing is sent again until tick 13.
        if (EntityTime - _proxyLastUpdateTime < ProxyTicksPerUpdate) return;

        // A rest update goes through the buffered path below instead, so a moving update is not
        // sent in the same call.
        if (_movement.NeedsProxyUpdate && !_movement.NeedsRestUpdate)
        {
            var stream = Singleton<NetworkManager>.Instance.BitStreamPool.GetFrameLease();
            stream.Stream.Write(EntityTime);
            _movement.WriteProxyUpdate(stream.Stream);
            RPCS("P", uLink.RPCMode.Others, false, stream);
            _proxyLastUpdateTime = EntityTime;
        }

        if (_movement.NeedsRestUpdate)
        {
            var rStream = Singleton<NetworkManager>.Instance.BitStreamPool.GetStream(true);
            rStream.Stream.Write(EntityTime);
            _movement.WriteRestUpdate(rStream.Stream);
            // Only the latest rest state stays buffered for peers that join later.
            RemoveRPCsByName("R");
            RPCS("R", uLink.RPCMode.OthersBuffered, true, rStream);
            // The pooled stream is returned to the pool only when the RPC holds no reference to
            // it.
            if (!rStream.HasReference()) { Singleton<NetworkManager>.Instance.BitStreamPool.Release(rStream); }
        }
    }
}
