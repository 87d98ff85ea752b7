/*
 * Plays the client-side look and sound of a placed explosive: standby and armed lights, a blinking
 * countdown with beeps, the fizz loop and the explosion effect. The server drives it through
 * SyncArmed, which swaps the buttons, starts a local countdown from TimeTilExplosion and closes
 * the interaction window. It also calls RPCDynamiteExplodeClient, which spawns the explosion and
 * disables the component. Update blinks only while IsArmed is set.
 */
using UnityEngine;

public class ExplosiveDynamicClient : HurtMonoBehavior
{
    public bool IsArmed;

    private float _explodeTime;

    public float TimeTilExplosion = 30f;

    public Light Light;

    public AudioSource BeepAudioSource;

    public OnOffButton StandbyButton;

    public OnOffButton ArmedButton;

    public AudioSource FizzSource;

    public GameObject ExplosionPrefab;

    private float _nextLightChange;

    private AudioClip _clip;

    private bool _lightOn;

    private BaseUsableDeviceClient _usable;

    private void Awake()
    {
        _usable = GetComponent<BaseUsableDeviceClient>();
    }

    /// <summary>
    /// Resets the indicators to standby and starts the fizz loop on every network instantiation.
    /// </summary>
    private void OnNetInstantiate()
    {
        base.enabled = true;
        if ((bool)BeepAudioSource)
        {
            _clip = BeepAudioSource.clip;
        }
        if ((bool)StandbyButton)
        {
            StandbyButton.SetLit(lit: true);
        }
        if ((bool)ArmedButton)
        {
            ArmedButton.SetLit(lit: false);
        }
        if ((bool)Light)
        {
            Light.enabled = false;
        }
        SyncArmed(isArmed: false);
        if ((bool)FizzSource && !FizzSource.isPlaying)
        {
            FizzSource.Play();
        }
    }

    private void Update()
    {
        if (IsArmed)
        {
            float time = Time.time;
            if (_nextLightChange < time)
            {
                if (_lightOn)
                {
                    _lightOn = false;
                    // The dark gap is a tenth of the remaining time: with 20 s left it lasts 2 s,
                    // so blinking speeds up as the explosion nears.
                    _nextLightChange = time + (_explodeTime - time) / 10f;
                }
                else
                {
                    if ((bool)BeepAudioSource)
                    {
                        BeepAudioSource.PlayOneShot(_clip);
                    }
                    _lightOn = true;
                    // Each flash lasts 0.1 s and starts with a beep.
                    _nextLightChange = time + 0.1f;
                }
                if ((bool)Light)
                {
                    Light.enabled = _lightOn;
                }
                if ((bool)ArmedButton)
                {
                    // Between flashes the armed button dims to 2 instead of switching off.
                    ArmedButton.Luminance = (_lightOn ? 100 : 2);
                    ArmedButton.SetLit(lit: true);
                }
            }
        }
    }

    [uLink.RPC]
    private void BeginAction(bool isArmed, uLink.NetworkMessageInfo info)
    {
    }

    [uLink.RPC]
    private void SyncArmed(bool isArmed)
    {
        // Only the change from unarmed to armed starts the countdown, so repeated armed syncs
        // leave _explodeTime where it is.
        if (isArmed && !IsArmed)
        {
            if ((bool)StandbyButton && (bool)ArmedButton)
            {
                StandbyButton.SetLit(lit: false);
                ArmedButton.SetLit(lit: true);
            }
            // The countdown runs on this client's clock, not on a time sent by the server.
            _explodeTime = Time.time + TimeTilExplosion;
            if ((bool)_usable)
            {
                _usable.ClientCloseInteraction();
            }
        }
        // Returning to standby swaps the buttons back and leaves the countdown value untouched.
        if (!isArmed && IsArmed && (bool)StandbyButton && (bool)ArmedButton)
        {
            StandbyButton.SetLit(lit: true);
            ArmedButton.SetLit(lit: false);
        }
        IsArmed = isArmed;
        if (_usable != null)
        {
            _usable.DisplayData.InteractionVerb = ((!IsArmed) ? EInteractionVerb.Arm : EInteractionVerb.Diffuse);
        }
    }

    [uLink.RPC]
    private void RPCDynamiteExplodeClient(uLink.NetworkMessageInfo info)
    {
        if (!uLink.Network.isServer)
        {
            Object.Instantiate(ExplosionPrefab, base.transform.position, base.transform.rotation);
            // Disabling stops Update's blinking and makes Unity call OnDisable, which stops the
            // fizz.
            base.enabled = false;
            // The light and beep are switched off only when both are assigned.
            if ((bool)Light && (bool)BeepAudioSource)
            {
                Light.enabled = false;
                BeepAudioSource.enabled = false;
            }
        }
    }

    private void OnDisable()
    {
        if ((bool)FizzSource)
        {
            FizzSource.Stop();
        }
    }
}
