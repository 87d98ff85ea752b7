/*
 * Base for a weather area that lives for a random lifetime and fades in and out. On the server,
 * NetworkStart seeds Random from the current time, draws the lifetime and a flat wind direction,
 * and sends the seed and server time to clients, buffered so that late joiners also get it.
 * Clients replay the same draws from that seed. Weight at a point is the lifetime curve times a
 * distance falloff inside the sphere collider's radius. Until initialisation, every weight is 0.
 */
using uLink;

using UnityEngine;

public abstract class WeatherEffector : SlowUpdater {
    public Vector2 LifeTimeRange;
    public float TimeAlive;
    public float TotalDuration;
    public EWeatherPreset WeatherType;

    public AnimationCurve DistanceFalloff = new AnimationCurve {
        keys = new[] {
            new Keyframe(0f, 0f),
            new Keyframe(0.25f, 1f),
            new Keyframe(0.75f, 1f),
            new Keyframe(1f, 0f)
        }
    };

    public AnimationCurve LifetimeStrength = new AnimationCurve {
        keys = new[] {
            new Keyframe(0f, 0f),
            new Keyframe(0.25f, 1f),
            new Keyframe(0.75f, 1f),
            new Keyframe(1f, 0f)
        }
    };

    /// <summary>
    /// A horizontal unit direction set from GetNormalizedFlatDir on both server and client.
    /// </summary>
    public Vector3 LocalWind { get; set; }

    protected bool IsInitialised, IsTearingDown;

    protected int Seed;

    /// <summary>
    /// Cached across all effectors. On a client, a destroyed player is looked up again from
    /// GameManager. Off the client, the cached reference is returned as it is.
    /// </summary>
    public static GameObject Player {
        get {
            if (_player != null) {
                if (!_player.Equals(null) || uLink.Network.isClient == false) {
                    return _player;
                }
            }

            if (!Singleton<GameManager>.Instance.FocusedPlayer) {
                return null;
            }

            _player = Singleton<GameManager>.Instance.FocusedPlayer;

            if (_player == null) Debug.LogWarning("WeatherEffector.Player was null!");

            return _player;
        }
    }

    public GameObject ClientEffects;

    /// <summary>
    /// Reads the collider that NetworkStart fetches, so it can only be used after NetworkStart has
    /// run.
    /// </summary>
    public float Range {
        get {
            return _sphereCollider.radius;
        }
    }

    /// <summary>
    /// For example, TimeAlive 30 with TotalDuration 120 gives 0.25, which is full strength on the
    /// default curve. While TotalDuration is still float.MaxValue, the weight stays near 0.
    /// </summary>
    protected float CurrentLifetimeWeight {
        get {
            var normalizedTime = Mathf.Clamp(TimeAlive / TotalDuration, 0f, 1f);
            return Mathf.Clamp(LifetimeStrength.Evaluate(normalizedTime), 0f, 1f);
        }
    }

    private SphereCollider _sphereCollider;

    private static GameObject _player;

    protected abstract void Init();

    public bool IsInWind(ITrackedObject affectedObject) {
        return IsInWind(affectedObject.GetCachedPosition());
    }

    /// <summary>
    /// A position counts as in the wind when nothing lies within 20 units upwind of it.
    /// </summary>
    public bool IsInWind(Vector3 pos) {
        return !Physics.Raycast(new Ray(pos, -LocalWind.normalized), 20f, 140574737);
    }

    public override void NetworkStart() {
        TotalDuration = float.MaxValue;
        TimeAlive = 0f;
        _sphereCollider = GetComponent<SphereCollider>();

        if (uLink.Network.isServer) {
            Seed = Mathf.CeilToInt(Time.time);
            Random.seed = Seed;
            TotalDuration = Random.Range(LifeTimeRange.x, LifeTimeRange.y);

            LocalWind = GetNormalizedFlatDir();

            RPC("RPCServerSyncClient", uLink.RPCMode.OthersExceptOwnerBuffered, Seed, (float) uLink.NetworkTime.serverTime);

            Object.Destroy(ClientEffects);

            IsInitialised = true;
        }

        Init();
    }

    /// <summary>
    /// With the default falloff, both the centre and the edge weigh 0. For example, Range 50 at
    /// distance 30 gives 0.4, which falls on the flat part of the curve, so the weight is 1 times
    /// the lifetime weight.
    /// </summary>
    private float GetWeight(float distance) {
        if (!IsInitialised || IsTearingDown) return 0;

        var distanceWeight = Mathf.Clamp(1f - distance / Range, 0f, 1f);

        var distanceScaledWeight = DistanceFalloff.Evaluate(distanceWeight);

        var weight = Mathf.Clamp(CurrentLifetimeWeight * distanceScaledWeight, 0f, 1f);

        return weight;
    }

    public float GetWeight(Vector3 position) {
        return GetWeight(Vector3.Distance(transform.position, position));
    }

    public float GetPlayerWeight() {
        return GetWeight(Player.transform.position);
    }

    private void Update() {
        // Runs every frame on both server and client. Clients start from the elapsed time given by
        // the sync RPC.
        TimeAlive += Time.deltaTime;
    }

    public static Vector3 GetNormalizedFlatDir() {
        var normalized = Vector3.zero;
        while (normalized == Vector3.zero) {
            // Integer Random.Range with these bounds returns -1 or 0. The result is therefore one
            // of three directions: −x, −z or their diagonal. The loop redraws when both values are
            // 0.
            normalized = new Vector3(Random.Range(-1, 1), 0, Random.Range(-1, 1)).normalized;
        }

        return normalized;
    }
}
