/*
 * Server-side lifetime for a leaking-pipe effect. Refresh stamps the time, and SlowUpdate destroys
 * the effect once TimeToDestroy seconds pass without a refresh, first unregistering it from
 * MachineNetworkManager.
 */
using UnityEngine;

public class ExposedPipeEffect : SlowUpdater
{
    private float _lastRefresh;
    public ParticleSystem Particles;
    public float TimeToDestroy = 4;

    public void Refresh()
    {
        _lastRefresh = Time.time;
    }
    
    public override float SlowUpdate(float tickSizes)
    {
        if(!uLink.Network.isServer)
            return 0;

        if(_lastRefresh + TimeToDestroy < Time.time) {
            Destroy();
            return 5;
        }
        return 2;
    }

    public void Destroy() {
        Singleton<MachineNetworkManager>.Instance.ExposedPipeExpiring(this);
        Singleton<NetworkManager>.Instance.NetDestroy(networkView);
    }
}
