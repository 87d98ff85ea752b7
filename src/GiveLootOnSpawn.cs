/*
 * When spawned over the network, rolls the configured loot table and gives each rolled item to a
 * storage component on the same object. An object without storage gets nothing.
 */
using Assets.Scripts.Core;

public class GiveLootOnSpawn : HurtMonoBehavior
{
    public ELootConfig LootConfig;

    public override void OnNetInstantiate()
    {
        var storage = gameObject.GetComponentByInterface<IStorable>();
        if (storage != null)
        {
            var rolled = LootCalculator.Instance.RollConfig(LootConfig);
            for (int i = 0; i < rolled.Count; i++)
            {
                storage.GiveItemServer(rolled[i]);
            }
        }
    }
}
