/*
 * Forwards animation events to the ICreatureSoundManager found among this object's ancestors in
 * Start; footsteps play only on clients, while attacks are passed on on every peer.
 */
using UnityEngine;
using Network = uLink.Network;

public class CreatureAnimationEventSoundManager : MonoBehaviour
{
    private ICreatureSoundManager _audioManager;

    public void Start()
    {
        _audioManager = transform.GetComponentByInterfaceInAncestors<ICreatureSoundManager>();
    }

    public void Footstep()
    {
        if (!Network.isServer)
        {
            _audioManager.PlayFootstep();
        }
    }

    public void Attack()
    {
         _audioManager.PlayAttack();
    }
}
