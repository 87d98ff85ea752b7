using Assets.Scripts.Core;
using UnityEngine;

/// <summary>
/// A creature's voice: plays its attack and alert sound groups and its footsteps on its own
/// AudioSource, found by CreatureAnimationEventSoundManager among the body's ancestors.
/// </summary>
public class CreatureSoundManager : MonoBehaviour, ICreatureSoundManager
{
    public AudioSource Source;
    public ESoundGroupType AttackSound;
    public ESoundGroupType AlertSound;

    public void PlayFootstep()
    {
        Play(Singleton<AudioClipManager>.Instance.GetRandomFootstepSound(EMaterialType.Dirt));
    }

    public void PlayAttack()
    {
        Play(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AttackSound));
    }

    public void PlayAlert()
    {
        Play(Singleton<AudioClipManager>.Instance.GetRandomClipFromGroup(AlertSound));
    }

    public AudioSource GetAudioSource()
    {
        return Source;
    }

    private void Play(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        Source.clip = clip;
        Source.Play();
    }
}
