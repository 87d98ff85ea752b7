/*
 * Base class for ambient effects that ease toward a target level. SetLevel records the target and
 * enables the effect when the level is above 0. Update lerps the current level each frame and
 * disables the effect once the level drops to 0.001 or below.
 */
using UnityEngine;

public class SmoothFadeAmbientEffect<T> : Singleton<T>, IAmbientEffect where T : SmoothFadeAmbientEffect<T>
{
    protected float _level;
    protected float _targetLevel;

    protected bool Enabled;
    public float FadeSpeed = 1;

    public virtual void SetLevel(float level)
    {
        if (!Mathf.Approximately(level, _targetLevel))
        {
            if (level > 0 && !Enabled)
            {
                Enabled = true;
                OnLevelEnable();
            }
            OnSetLevel(level);
            _targetLevel = level;
        }
    }
    protected virtual void OnSetLevel(float level)
    {
    }

    protected virtual void OnUpdateLevelFade(float level)
    {
    }

    protected virtual void OnLevelDisable()
    {
    }

    protected virtual void OnLevelEnable()
    {
    }

    public virtual void Update()
    {
        if (Enabled)
        {
            // Each frame covers FadeSpeed*deltaTime of the remaining gap, about 1.7% at speed 1
            // and 60 fps. A fade toward 0 therefore ends only when it crosses the 0.001 threshold.
            _level = Mathf.Lerp(_level, _targetLevel, FadeSpeed * Time.deltaTime);

            if (_level <= 0.001f)
            {
                Enabled = false;
                OnLevelDisable();
            }
            else
            {
                OnUpdateLevelFade(_level);
            }
        }
    }
}
