/*
 * Turns mining hits on an entity into loot on the server. Each Mined event adds the hit value to a
 * running _healthTillNextRoll. Depending on RollPerHit, loot is rolled once per hit or once per
 * MineHealthPerRoll of value used up. GenerateItems puts each item into the miner's storage when
 * it is close enough, or drops it in the world. A Die event removes the node through the network
 * shortly after, unless Indestructable is set.
 */
using Assets.Scripts.Core;
using UnityEngine;

public class ResourceNode : HurtMonoBehavior
{
    public bool RollPerHit;
    public float MineHealthPerRoll = 100.0f;
    public ELootConfig LootConfig;
    public float MaxAutocollectDistance = 4.0f;
    public bool Indestructable;

    private float _healthTillNextRoll;
    private EntityStats _stats;

    private void Start()
    {
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += _stats_OnEventPublished;

        _healthTillNextRoll = MineHealthPerRoll;
    }

    private void _stats_OnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        if (uLink.Network.isServer && eventData.EventType == EEntityEventType.Mined)
        {
            var location = transform.position + Vector3.up * 3.0f;
            var normal = Vector3.up;
            // Without source data, a hit counts as -1 and loot appears 3 units above the node.
            var damage = -1.0f;
            GameObject source = null;

            if (sourceData != null)
            {
                location = sourceData.Location;
                normal = sourceData.Normal;
                damage = sourceData.Value;
                source = sourceData.EntitySource;
            }

            _healthTillNextRoll += damage;
            int spawnedCount = 0;
            if (RollPerHit)
            {
                GenerateItems(location, normal, ref spawnedCount, source);
                //Roll only once no matter what, set next roll.
                _healthTillNextRoll += MineHealthPerRoll;
            }
            else
            {
                // With MineHealthPerRoll 100 and the counter at 100, a hit of -250 leaves -150.
                // That gives two rolls: -150 to -50, then -50 to 50.
                while (_healthTillNextRoll < 0.0f)
                {
                    GenerateItems(location, normal, ref spawnedCount, source);

                    _healthTillNextRoll += MineHealthPerRoll;
                }  
            }
        }
        else if (uLink.Network.isServer && eventData.EventType == EEntityEventType.Die && !Indestructable)
        {
            //I did this because destroying the network object right away causes all
            //kinds of problems
            Invoke("DestroyMe", 0.1f);
        }
    }

    private void GenerateItems(Vector3 position, Vector3 normal, ref int spawnedCount, GameObject sourceObject)
    {
            var contents = LootCalculator.Instance.RollConfig(LootConfig);
            IStorable takeIn = null;
            if (sourceObject != null)
            {
                takeIn = sourceObject.GetComponentByInterface<IStorable>();
            }
            for (int j = 0; j < contents.Count; j++)
            {
                // Distance is measured from the hit location, not from the node, to the storage
                // owner's object.
                if (takeIn != null && Vector3.Distance(takeIn.GetGameObject().transform.position, position) < MaxAutocollectDistance)
                {
                    var result = takeIn.GiveItemServer(contents[j], 0, int.MaxValue);
                    // Items the storage does not accept fall to the ground at the hit point.
                    if (!result)
                    {
                        GlobalItemManager.SpawnWorldItemNice(contents[j], position);
                    }
                }
                else
                {
                    GlobalItemManager.SpawnWorldItemNice(contents[j], position);
                }
                // Counts every item, whether stored or dropped.
                ++spawnedCount;
            }
    }

    public void DestroyMe()
    {
        //Networking deinstantiate
         Singleton<NetworkManager>.Instance.NetDestroy(transform.GetComponentInAncestors<uLink.NetworkView>());
    }
}
