/*
 * Lets a plant entity die on the server. Awake subscribes to its EntityStats events only when
 * running as server. A Die or Overheat event marks the plant Dead and network-destroys it.
 * OnNetInstantiate clears Dead when the object is network-instantiated.
 */
using UnityEngine;
using Network = uLink.Network;

public class PlantStatManager : HurtMonoBehavior
{
    public bool Dead;
    private EntityStats _stats;

    public PlantEntityAesthetic[] PlantEntityAesthetics;

    public bool CheckProximity = false;
    public Collider[] SelfColliders;
    public float RequiredSpace = 1f;
    public float ThinkSpeed = 10f;

    public void Awake()
    {
        if (Network.isServer)
        {
            _stats = GetComponent<EntityStats>();
            _stats.OnEventPublished += StatsOnEventPublished;
        }    
    }

    public override void OnNetInstantiate()
    {
        Dead = false;
    }

    private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        // Clients never subscribe in Awake; this check repeats the server condition inside the
        // handler itself.
        if (!Network.isServer)
        {
            return;
        }

        if (!Dead)
        {
            if (eventData.EventType == EEntityEventType.Die || eventData.EventType == EEntityEventType.Overheat)
            {
                DieServer();
            }
        }
    }

    private void DieServer()
    {
        // Dead makes the destroy run once, even if both a Die and an Overheat event arrive.
        if (Dead)
        {
            return;
        }
        Dead = true;
        Singleton<NetworkManager>.Instance.NetDestroy(networkView);
    }
}
