/*
 * Plays a player's sounds on the client, using random clips from AudioClipManager groups. Update
 * detects landings from grounded changes, FootStep picks clips by ground material, and PlaySound
 * and FXEventClient map codes to groups. The FX, PF and PS RPCs are sent by
 * PlayerAudioManagerServer with the enum cast to a byte. Update, FX, FootStep, PlaySound and
 * PlayGroupRandom return early on the server.
 */
using uLink;
using UnityEngine;
using Random = UnityEngine.Random;
using Network = uLink.Network;

public enum EPlayerSoundGroup
{
    Footstep, Damaged, Hungry, WellFed,
    GunBoltPushforward, GunBoltPullback, GunhandleImpact, GunClipInsert, GunClipHit
}
public class PlayerAudioManager: HurtMonoBehavior
{
    public AudioSource FootstepSource;
    public AudioSource GunshotSource;
    public AudioSource ImpactSource;
    private CharacterAnimationInputs _animInputs;
    private bool _lastGrounded;
    /// <summary>
    /// Holds the Time.time at which the player last left the ground, not a duration.
    /// </summary>
    private float _timeNotGrounded;
    private ICharacterControllerGrounded _controller;
    private CrosshairHitIndicator _crosshairHit;

    void Awake ()
    {
        _animInputs = GetComponent<CharacterAnimationInputs>();
        _controller = gameObject.GetComponentByInterface<ICharacterControllerGrounded>();
        _crosshairHit = FindObjectOfType<CrosshairHitIndicator>();
    }

    public void OnNetInstantiate()
    {
        // With both cleared, the first grounded frame counts as a landing measured from time 0.
        _timeNotGrounded = 0.0f;
        _lastGrounded = false;
    }

    void Update ()
    {
        if (Network.isServer)
        {
            return;
        }
        var time = Time.time;
        // Leaving the ground stamps the time, and landing more than 0.2 s later plays a soft-fall
        // clip at volume 0.2. For example, leaving at 10.0 and landing at 10.3 plays it, while
        // landing at 10.15 stays silent.
        if (_lastGrounded && _animInputs.IsGrounded == false)
        {
            _timeNotGrounded = time;
        }

        if (!_lastGrounded && _animInputs.IsGrounded)
        {
            if ((time - _timeNotGrounded) > 0.2f)
            {
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.SoftFall), 0.2f);
            }
        }

        _lastGrounded = _animInputs.IsGrounded;
    }

    public void FXEventClient(EPlayerEffectEvent code)
    {

        switch (code)
        {
            case EPlayerEffectEvent.Damaged:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PlayerOuch), 0.7f);
                break;
            case EPlayerEffectEvent.Hungry:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PlayerHungry), 0.7f);

                break;
            case EPlayerEffectEvent.WellFed:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.PlayerWellFed), 0.7f);

                break;
        }
    }

    [uLink.RPC]
    public void FX(byte code)
    {
        if (Network.isServer)
        {
            return;
        }
        // Codes other than Damaged, Hungry and WellFed fall through the switch and play nothing.
        var fxEvent = (EPlayerEffectEvent) code;
        FXEventClient(fxEvent);
    }

    public void PlayGroupRandom(ESoundGroupType group, float volumeScale = 1)
    {
        if (Network.isServer)
        {
            return;
        }

        GunshotSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
    }

    public void PlaySoundClientFootstepSource(ESoundGroupType group)
    {
        // An arrow or bullet hit also sets the crosshair hit indicator's alpha to 1.
        if (group == ESoundGroupType.ArrowHit || group == ESoundGroupType.AutoBulletHit)
        {
            _crosshairHit.AlphaValue = 1;
        }

        FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
    }
    [uLink.RPC]
    public void PF(byte type)
    {
        // Sent by the server only to the owner; a byte with no matching group makes
        // GetRandomClipFromGroup warn and return null.
        var group = (ESoundGroupType) type;
        PlaySoundClientFootstepSource(group);
    }

    [uLink.RPC]
    public void PS(byte type)
    {
        var group = (ESoundGroupType) type;
        // Same hit flash as PF, but the sound plays on the gunshot source at default volume.
        if (group == ESoundGroupType.ArrowHit || group == ESoundGroupType.AutoBulletHit)
        {
            _crosshairHit.AlphaValue = 1;
        }
        GunshotSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(group));
    }

    internal void FootStep()
    {
        if (Network.isServer)
        {
            return;
        }
        // Skips steps while airborne or while the xz() magnitude of the velocity spring's current
        // value is below 3.0.
        if (_animInputs.VelocitySpring.CurrentValue.xz().magnitude < 3.0f || !_animInputs.IsGrounded)
        {
            return;
        }

        if (_controller != null)
        {
            // Materials with no footstep table make GetRandomFootstepSound return null; without a
            // grounded controller, Dirt is used.
            FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(_controller.GetGroundedMaterial()), 0.3f);
        }
        else
        {
            FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(EMaterialType.Dirt), 0.3f);
        }
    }

    public void PlaySound(int soundId)
    {
        if (Network.isServer)
        {
            return;
        }
        // Ids 1–3 play at volume 0.2, 4 at 0.5 and 5 at 1; other ids play nothing.
        switch (soundId)
        {
            case 1:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunHandleImpact), 0.2f);
                break;
            case 2:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunBoltPullback), 0.2f);
                break;
            case 3:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunBoltPushforward), 0.2f);
                break;
            case 4:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunClipInsert), 0.5f);
                break;
            case 5:
                FootstepSource.PlayOneShot(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(ESoundGroupType.GunClipHit), 1f);
                break;
        }
    }
}
