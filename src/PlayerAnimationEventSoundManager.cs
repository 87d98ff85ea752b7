/*
 * Relays animation events on a player to the PlayerAudioManager found in its ancestors, on clients
 * only. Footsteps and numbered sounds each have their own 0.1 s throttle.
 */
using UnityEngine;
using Network = uLink.Network;

public class PlayerAnimationEventSoundManager : MonoBehaviour
{
    private PlayerAudioManager _audioManager;
    private float _lastStepTime;
    private float _lastGunSound;

    public GameObject MarkerRight;
    public GameObject MarkerLeft;
    public void Awake()
    {
        _audioManager = transform.GetComponentInAncestors<PlayerAudioManager>();
    }

    public void Footstep()
    {
        if (!Network.isServer && _audioManager != null && Time.time - _lastStepTime >= 0.1f)
        {
            _lastStepTime = Time.time;
            _audioManager.FootStep();
            
        }
    }

    public void PlaySound(int soundId)
    {
        if (!Network.isServer && _audioManager != null && Time.time - _lastGunSound >= 0.1f)
        {
            _lastGunSound = Time.time;
            // soundId values 1 to 5 select gun sounds in PlayerAudioManager.PlaySound; other
            // values play nothing.
            _audioManager.PlaySound(soundId);
        }
    }
}
