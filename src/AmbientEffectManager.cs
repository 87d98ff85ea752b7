using System.Collections.Generic;
using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// Hands stat-driven ambient levels (from PlayerStatManager) to the screen effect registered for each
/// effect. A level for an effect with no handler is dropped.
/// </summary>
public class AmbientEffectManager : Singleton<AmbientEffectManager>
{
    private readonly Dictionary<EAmbientEffect, IAmbientEffect> _handlers = new Dictionary<EAmbientEffect, IAmbientEffect>();

    public void RegisterEffectHandler(EAmbientEffect effect, IAmbientEffect handler)
    {
        _handlers[effect] = handler;
    }

    public void SetAmbientEffectLevel(EAmbientEffect effect, float level)
    {
        IAmbientEffect handler;
        if (_handlers.TryGetValue(effect, out handler))
        {
            handler.SetLevel(level);
        }
    }
}
