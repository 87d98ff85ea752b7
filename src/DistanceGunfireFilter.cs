/*
 * On clients, muffles a gunfire source by its distance to the focused player. Start adds a lowpass
 * and a highpass filter to this object, and each slow update retunes both cutoffs from two
 * distance curves.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;

public class DistanceGunfireFilter : SlowUpdater
{
    public AnimationCurve LowpassCurve;
    public AnimationCurve HighpassCurve;
    public float LowpassMax = 3000;
    public float LowpassMin = 0;
    public float HighpassMin = 50000;
    public float HighpassMax = 20000;

    private SEF_lowpass _lowpassFilter;
    private AudioHighPassFilter _highpassFilter;
    private Transform _transform;

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        if (Network.isServer)
        {
            Destroy(this);
        }
        _transform = transform;
        _lowpassFilter = gameObject.AddComponent<SEF_lowpass>();
        _highpassFilter = gameObject.AddComponent<AudioHighPassFilter>();

        _lowpassFilter.resonance = 1.414f;
    }
    
    public override float SlowUpdate(float tickSizes)
    {
        var focusedPlayer = Singleton<GameManager>.Instance.FocusedPlayer;
        if (focusedPlayer == null || _transform == null)
        {
            return 2f;
        }
        var distance = Vector3.Distance(focusedPlayer.transform.position, _transform.position);

        // Each curve maps distance to a blend between min and max, and Lerp clamps it to 0..1; for
        // example, a highpass blend of 0.5 gives 35000, halfway from 50000 down to 20000.
        _lowpassFilter.cutoffFrequency = (int)Mathf.Lerp(LowpassMin, LowpassMax, LowpassCurve.Evaluate(distance));
        _highpassFilter.cutoffFrequency = Mathf.Lerp(HighpassMin, HighpassMax, HighpassCurve.Evaluate(distance));
        return 3f;
    }
}
