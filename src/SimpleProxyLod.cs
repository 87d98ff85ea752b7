using UnityEngine;

/// <summary>
/// This script swaps out Animators for proxy players
/// </summary>
public class SimpleProxyLod : SlowUpdater
{
    #region Instance Variables

    private Transform _mainCameraTransform;
    private Transform _transform;

    public CharacterAnimationInputs AnimationInputs;


    /// <summary>
    /// The distance in meters the camera must be before swapping
    /// </summary>
    public float LodDistance = 50f;

    public bool Enabled = true;
    /// <summary>
    /// Used to compare sqr distances from main camera because Vector2.Distance is expensive.
    /// </summary>
    private float _sqrCuttoff;
    
    /// <summary>
    /// This value is used to compare to last state that was set by this script. 
    /// </summary>
    private bool _lastValue = true;

    #endregion

    #region LifeCycleFunctions

    public void Awake()
    {
        _transform = transform;
        AnimationInputs = GetComponent<CharacterAnimationInputs>();
        // Fixed at Awake; the default 50 gives 2500.
        _sqrCuttoff = LodDistance * LodDistance;

    }

    public override void NetworkStart()
    {
        base.NetworkStart();

        // Get the players main camera
        var mainCamera = Camera.main;
        _mainCameraTransform = mainCamera != null ? mainCamera.transform : null;
        if (_mainCameraTransform == false)
        {
            Debug.LogError("No main camera found in scene!");
            return;
        }
    }

    #endregion

    public override float SlowUpdate(float tickSizes)
    {
        if (_mainCameraTransform == null)
        {
            var cam = Camera.main;
            if (cam != null)
            {
                _mainCameraTransform = cam.transform;
            }
            // Retries until a camera exists; UseLowLod stays untouched meanwhile.
            return 5;
        }
        
        if(!Enabled)
        {
            // Disabled forces the full animation path on every tick.
            AnimationInputs.UseLowLod = false;
            return 10;
        }

        var distance = Vector3.SqrMagnitude(_mainCameraTransform.position - _transform.position);

        if (distance > _sqrCuttoff)
        {
            // Acts only when the state changes and then returns 50 rather than the usual 5.
            if (_lastValue)
            {
                AnimationInputs.UseLowLod = true;
                _lastValue = false;
                return 50;
            }
        }
        else
        {
            if (!_lastValue)
            {
                AnimationInputs.UseLowLod = false;
                _lastValue = true;
                return 50;
            }
                
        }
        return 5;

    }
}
