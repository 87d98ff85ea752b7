using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Server side of a growing crop: GrowTime seconds after it is network-instantiated it turns ripe
/// and raises OnRipe once.
/// </summary>
public class GrowingPlantServer : HurtMonoBehavior
{
    public float GrowTime = 300f;
    public UnityEvent OnRipe = new UnityEvent();

    private float _growth;
    private bool _ripe;

    public override void OnNetInstantiate()
    {
        base.OnNetInstantiate();
        _growth = 0f;
        _ripe = false;
    }

    private void Update()
    {
        if (_ripe || !uLink.Network.isServer)
        {
            return;
        }
        _growth += Time.deltaTime;
        if (_growth >= GrowTime)
        {
            _ripe = true;
            OnRipe.Invoke();
        }
    }
}
