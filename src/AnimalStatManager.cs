/*
 * Handles an animal's death on the server by listening to the EntityStats events on the same
 * object. On the first Die event it tells other peers through RPCDie, spawns rolled loot at the
 * animal's position, runs the death network event locally and makes nearby AI perceive the killer.
 * The Dead flag blocks repeat handling until OnNetInstantiate clears it.
 */
using System.Linq;
using UnityEngine;

public class AnimalStatManager : HurtMonoBehavior 
{
	public bool Dead;
	private EntityStats _stats;
	public ELootConfig LootConfig;
	public void Start()
	{
		_stats = GetComponent<EntityStats>();
		_stats.OnEventPublished += this.StatsOnEventPublished;
	}

    public override void OnNetInstantiate()
    {
        CancelInvoke();
        Dead = false;
    }

	private void StatsOnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
	{
        if (Dead || !uLink.Network.isServer)
            return;

		if (eventData.EventType == EEntityEventType.Die)
		{
            Dead = true;
			// Only the upward x and z push is capped at 20, and y is fixed at 3; a velocity of
			// (35, 0, -50) gives (20, 3, -50).
			var impactVector = new Vector3(Mathf.Min(sourceData.Velocity.x, 20), 3, Mathf.Min(sourceData.Velocity.z, 20));
			RPC("RPCDie", uLink.RPCMode.Others, impactVector);
            DropLoot();
            new NetworkEventDie(){ImpactVector = impactVector}.Execute(gameObject, EEventExecutionSource.StandardTickClient, ENetworkEventExecutionTiming.OnTick);

            if (sourceData.EntitySource != null)
            {
                // Each neighbour that has an AIPerception is forced to perceive the killer.
                var surroundings = Singleton<EntityTracker>.Instance.GetNearestNeighbours(transform.position, 60);
                for (int i = 0; i < surroundings.Count; i++)
                {
                    var neighbour = surroundings[i].Value.GetGameObject().GetComponent<AIPerception>();
                    if (neighbour != null)
                        neighbour.ForcePercieve(sourceData.EntitySource);
                }
            }
		}
    }

    private void DropLoot()
    {
        var drops = LootCalculator.Instance.RollConfig(LootConfig).ToList();

        float dropSpacing = 0;
        for (int i = 0; i < drops.Count; i++)
        {
            GlobalItemManager.SpawnWorldItemNice(drops[i], transform.position);
            dropSpacing += 0.4f;
        }
    }

	void OnDead()
	{
		if (uLink.Network.isServer)
            Invoke("SlowDestroy",1);
	}

	public void SlowDestroy()
	{
        if (uLink.Network.isServer)
            Singleton<NetworkManager>.Instance.NetDestroy(networkView);
	}

}
