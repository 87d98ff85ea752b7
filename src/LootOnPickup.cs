/*
 * When the device on this object begins being used, rolls the configured loot, gives each rolled
 * stack to the using player's owner, then destroys this object over the network so the pickup
 * disappears after one use.
 */
using System.Collections.Generic;
using Assets.Scripts.Core;

public class LootOnPickup : HurtMonoBehavior
{
    public ELootConfig LootConfig;
    BaseUsableDevice _usable;

    public void Start()
    {
        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;
    }

    private void OnBeginUseEvent(WorldItemInteractServer player)
    {
        List<ItemInstance> loot = LootCalculator.Instance.RollConfig(LootConfig);

        for (int i = 0; i < loot.Count; ++i)
        {
            Singleton<GlobalItemManager>.Instance.GiveItem(player.Owner, loot[i].Item, loot[i].StackSize);
        }
        Singleton<NetworkManager>.Instance.NetDestroy(networkView);
    }

}
