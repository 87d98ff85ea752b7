/*
 * Base for skybox effects that sit under a WeatherEffector. On Start it finds the nearest ancestor
 * effector and then runs the subclass Initialise. Every frame in which a player exists, it can
 * snap to the player plus Offset and then calls Tick. Its weight arrives through SetWeight, and
 * GetPlayerWeight turns that weight into a per-frame cached value for the player. LateUpdate
 * clears the cache, so the value is computed again the next frame.
 */
using UnityEngine;

public abstract class SkyboxClientEffectSimple : HurtMonoBehavior, ISkyboxClientEffect {
    public bool FollowPlayer;
    public Vector3 Offset;

    public AnimationCurve Bias = new AnimationCurve {
        keys = new[] {
            new Keyframe(0f, 1f),
            new Keyframe(1f, 1f)
        }
    };

    public AnimationCurve DistanceFalloff = new AnimationCurve {
        keys = new[] {
            new Keyframe(0f, 0f),
            new Keyframe(1f, 1f)
        }
    };

    public bool ScaleToPlayer = true;

    protected WeatherEffector Effector;

    private float _currentWeight;

    public bool _hasCache;
    public float _cachedPlayerWeight;

    public abstract void Teardown();

    public void SetWeight(float weight) {
        _currentWeight = weight;
    }

    public abstract void Tick(float deltaTime);

    // Use this for initialization
    private void Start() {
        Effector = transform.GetComponentInAncestors<WeatherEffector>();

        Initialise();
    }

    /// <summary>
    /// Only the first call in a frame does the work. Later calls return the cached value until
    /// LateUpdate resets _hasCache. When no player exists the result is 0 and nothing is cached.
    /// </summary>
    protected float GetPlayerWeight() {
        if (WeatherEffector.Player == null) return 0;
        if (_hasCache) return _cachedPlayerWeight;

        var value = 0f;

        if (!ScaleToPlayer) {
            value = Mathf.Clamp(Bias.Evaluate(_currentWeight), 0f, 1f);
        }
        else {
            value = GetWeight(WeatherEffector.Player.transform.position);
        }

        _cachedPlayerWeight = value;
        _hasCache = true;

        return value;
    }

    /// <summary>
    /// Distance is measured from the parent's position, not this object's. For example, with Range
    /// 100, a distance of 25 gives a distanceWeight of 0.75. The default falloff curve gives back
    /// 0.75, and the default flat Bias multiplies it by 1, so the result is 0.75.
    /// </summary>
    protected float GetWeight(Vector3 position) {
        if (Effector == null) {
            Effector = transform.GetComponentInAncestors<WeatherEffector>();
        }

        var distance = Vector3.Distance(position, transform.parent.position);
        var distanceWeight = 1f - Mathf.Clamp(distance / Effector.Range, 0f, 1f);

        var finalWeight = Mathf.Clamp(DistanceFalloff.Evaluate(distanceWeight) * Bias.Evaluate(_currentWeight), 0f, 1f);

        return finalWeight;
    }

    protected abstract void Initialise();

    // Update is called once per frame
    private void Update() {
        if (WeatherEffector.Player == null) return;

        if (FollowPlayer) transform.position = WeatherEffector.Player.transform.position + Offset;

        Tick(Time.deltaTime);
    }

    private void LateUpdate() {
        _hasCache = false;
    }
}
