/*
 * Rolls the node's loot once when its entity dies on the server. The loot goes straight to the
 * killer's storage if that is within MaxAutocollectDistance of the node; otherwise it drops at the
 * node's position plus _centerOfMassPoint. The node is then network-destroyed a moment later.
 */
using Assets.Scripts.Core;
using UnityEngine;


public class ResourceNodeOneRoll : HurtMonoBehavior
{
    public ELootConfig LootConfig;
    private EntityStats _stats;
    public Vector3 _centerOfMassPoint;
    public float MaxAutocollectDistance = 5.0f;

    private void Awake()
    {
        _stats = GetComponent<EntityStats>();
        _stats.OnEventPublished += _stats_OnEventPublished;
    }

    private void _stats_OnEventPublished(EntityEventData eventData, EntityEffectSourceData sourceData)
    {
        if (uLink.Network.isServer && eventData.EventType == EEntityEventType.Die)
        {
            IStorable takeIn = null;
            var distCheck = false;
            // sourceData is dereferenced without a check, so Die events must carry source data.
            if (sourceData.EntitySource != null)
            {
                takeIn = sourceData.EntitySource.GetComponentByInterface<IStorable>();
                if (takeIn != null)
                {
                    // The range check is made once, against the node's position, before any items
                    // are handed out.
                    distCheck = Vector3.Distance(takeIn.GetGameObject().transform.position, transform.position) < MaxAutocollectDistance;
                }
            }


            var contents = LootCalculator.Instance.RollConfig(LootConfig);
            for (int j = 0; j < contents.Count; j++)
            {
                if (takeIn != null && distCheck)
                {
                    Singleton<GlobalItemManager>.Instance.GiveItem(contents[j].Item, contents[j].StackSize, takeIn);
                }
                else
                {
                    // _centerOfMassPoint is added in world axes, so the node's rotation does not
                    // turn it.
                    GlobalItemManager.SpawnWorldItemNice(contents[j], transform.position + _centerOfMassPoint);
                }

            }

            Invoke("DestroyMe", 0.01f);

        }
    }

    public void DestroyMe()
    {
        //Networking deinstantiate
        Singleton<NetworkManager>.Instance.NetDestroy(transform.GetComponentInAncestors<uLink.NetworkView>());
    }
}
