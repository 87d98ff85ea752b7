/*
 * Switches parts of an object off while the main camera is farther than LodDistance and back on
 * when it returns. Awake caches the renderers, colliders, rigidbodies and animators under
 * TargetGameObject; SlowUpdate, driven through the SlowUpdater base, compares squared distance and
 * acts only when the state flips, tracked in _lastValue. Per-kind flags decide which caches are
 * touched, SubstituteObject is shown while far, and DisableWholeGameObject also deactivates the
 * target.
 */
using UnityEngine;
/// <summary>
/// This script disables certain components of a player based on distance to main camera
/// </summary>
public class SimpleClientLod : SlowUpdater {

    #region Instance Variables

    private Renderer[] _renderers;
    private Rigidbody[] _rigidbodies;
    private Collider[] _colliders;
    private Animator[] _animators;

    public bool DisableWholeGameObject = false;
    private Transform _mainCameraTransform;
    private Transform _transform;

    public GameObject TargetGameObject;
    public GameObject SubstituteObject;

    [SerializeField]
    public bool Renderers = true;
    [SerializeField]
    public bool Rigidbodies = true;
    [SerializeField]
    public bool Colliders = true;

    [SerializeField]
    public bool Animators = true;
    /// <summary>
    /// The distance in meters the camera must be before swapping
    /// </summary>
    [SerializeField]
    public float LodDistance = 600f;

    public bool Enabled = true;

    public bool Visible;

    /// <summary>
    /// Used to compare sqr distances from main camera because Vector2.Distance is expensive.
    /// </summary>
    private float _sqrCuttoff;

    /// <summary>
    /// This float represents the buffer range where we do not implement changes to the LOD state
    /// This improves situations where a character is constantly on a distance boundary where thye switch constantly between high/Low LODs
    /// </summary>
    [SerializeField]
    public float TransitionPercentage = 0.1f;

    private bool _lastValue = true;

    #endregion

    #region LifeCycleFunctions

    public void Awake()
    {
        _transform = transform;

        TargetGameObject = TargetGameObject ?? gameObject;
        // GetComponentsInChildren skips inactive children by default, and these caches are never
        // refreshed, so components added or activated later are not toggled.
        _renderers = TargetGameObject.GetComponentsInChildren<Renderer>();
        _colliders = TargetGameObject.GetComponentsInChildren<Collider>();
        _rigidbodies = TargetGameObject.GetComponentsInChildren<Rigidbody>();
        _animators = TargetGameObject.GetComponentsInChildren<Animator>();
        // Computed once, so later edits to LodDistance have no effect; the 600 m default gives
        // 360000.
        _sqrCuttoff = LodDistance * LodDistance;

    }

    public override void NetworkStart()
    {
        base.NetworkStart();

        // Get the players main camera
        var mainCamera = Camera.main;
        // A missing camera is only logged; SlowUpdate keeps retrying Camera.main until one exists.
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
            return 5;
        }
        

        // While disabled, renderers, rigidbodies and colliders are forced on every call, subject
        // to their flags; animators, the substitute and _lastValue are left as they are.
        if(!Enabled)
        {
            ToggleRenderers(true);
            ToggleRigidbodies(true);
            ToggleColliders(true);
            return 10f;

        }

        var distance = Vector3.SqrMagnitude(_mainCameraTransform.position - _transform.position);

        // E.g. with the camera 700 m away, 490000 exceeds 360000, so the far branch runs once and
        // then does nothing until the camera comes within 600 m.
        if (distance > _sqrCuttoff)
        {
            if (_lastValue)
            {
                if (Renderers)
                    ToggleRenderers(false);
                if (Colliders)
                    ToggleColliders(false);
                if (Rigidbodies)
                    ToggleRigidbodies(false);
                if (Animators)
                    ToggleAnimators(false);
                if (SubstituteObject != null)
                    SubstituteObject.SetActive(true);
                if (DisableWholeGameObject)
                    TargetGameObject.SetActive(false);
                _lastValue = false;
            }
        }
        else
        {
            // The near branch calls every toggle; each checks its own flag, so kinds switched off
            // in the inspector stay untouched.
            if (!_lastValue)
            {
                ToggleRenderers(true);
                ToggleRigidbodies(true);
                ToggleColliders(true);
                ToggleAnimators(true);
                if (DisableWholeGameObject)
                    TargetGameObject.SetActive(true);
                _lastValue = true;
                if (SubstituteObject != null)
                    SubstituteObject.SetActive(false);
            }

        }

        Visible = _lastValue;
        return 5;

    }

    private void ToggleAnimators(bool value)
    {
        if (!Animators)
            return;

        for (int i = 0; i < _animators.Length; i++)
        {
            _animators[i].enabled = value;
        }
    }
    private void ToggleColliders(bool value)
    {
        if (!Colliders)
            return;

        for (int i = 0; i < _colliders.Length; i++)
        {
            _colliders[i].enabled = value;
        }
    }

    private void ToggleRigidbodies(bool value)
    {
        if (!Rigidbodies)
            return;

        for (int i = 0; i < _rigidbodies.Length; i++)
        {
            // Rigidbody has no enabled flag, so bodies are slept or woken instead, and only when
            // their state differs.
            if (value && _rigidbodies[i].IsSleeping())
                _rigidbodies[i].WakeUp();
            else if (!value && !_rigidbodies[i].IsSleeping())
                _rigidbodies[i].Sleep();
        }
    }
    private void ToggleRenderers(bool value)
    {
        if (!Renderers)
            return;

        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].enabled = value;
        }
    }

}
