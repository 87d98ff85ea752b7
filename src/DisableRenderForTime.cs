/*
 * Hides every renderer, particle emitter and light on the object and its children for EnableTime
 * seconds after it is network-instantiated, then shows them again. One _enabled flag drives all of
 * them through Think, which also runs every frame in Update, so other code toggling these
 * components is overridden each frame.
 */
using System.Collections.Generic;
using EntitySystem;
using UnityEngine;

public class DisableRenderForTime : HurtMonoBehavior
{
    public float EnableTime = 5f;
    private List<ParticleSystem> _particles;
    private List<Renderer> _renderers;
    private List<Light> _lights;

    private void Awake()
    {
        _renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
        _renderers.AddRange(GetComponents<Renderer>());

        _particles = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>());
        _particles.AddRange(GetComponents<ParticleSystem>());

        _lights = new List<Light>(GetComponentsInChildren<Light>());
        _lights.AddRange(GetComponents<Light>());
    }

    private bool _enabled;

    public virtual void OnNetInstantiate()
    {
        SetEnabled(false);
        // Cancelling first means a repeat instantiate restarts the delay instead of letting an
        // older pending timer fire early.
        CancelInvoke("EnableComponents");
        Invoke("EnableComponents", EnableTime);
    }

    private void EnableComponents()
    {
        SetEnabled(true);
    }

    private void SetEnabled(bool p)
    {
        _enabled = p;
        Think();
    }

    public virtual void OnNetDestroy()
    {
        SetEnabled(false);
        Think();
    }

    private void Update()
    {
        Think();
    }

    private void Think()
    {
        for (int i = 0; i < _renderers.Count; i++)
            _renderers[i].enabled = _enabled;

        for (int i = 0; i < _particles.Count; i++)
        {
            _particles[i].enableEmission = _enabled;
            // Clearing removes particles already in flight, so hiding takes effect at once.
            if (!_enabled)
                _particles[i].Clear();
        }

        for (int i = 0; i < _lights.Count; i++)
            _lights[i].enabled = _enabled;
    }

    private void OnDisable()
    {
        // Everything is turned off on disable, since Update no longer enforces the flag after
        // that.
        SetEnabled(false);
        Think();
    }
}
