/*
 * Harvest interaction for a plant. At spawn the prompt shows Gather, blocked with NotRipeYet. When
 * GrowingPlantServer fires OnRipe, the block is cleared and synced. A use while ripe rolls the
 * loot config, gives each item to the user's storage, and net-destroys the plant.
 */
using UnityEngine;
using Assets.Scripts.Core.UserInterface.Elements;
using Assets.Scripts.Core.World;

public class GrowingPlantUsable : BaseUsableDevice
{
    public ELootConfig LootConfig = ELootConfig.Owrong;
    private GrowingPlantServer _plant;
    private bool _isRipe;

    public void Awake()
    {
        _plant = GetComponent<GrowingPlantServer>();
        // The listener is added once per component; OnNetInstantiate resets ripeness for each
        // spawn.
        _plant.OnRipe.AddListener(OnRipe);
    }

    public override void OnNetInstantiate()
    {
        _isRipe = false;
        base.OnNetInstantiate();
        DisplayData.InteractionVerb = EInteractionVerb.Gather;
        DisplayData.BlockedReason = EInteractionBlockedReason.NotRipeYet;
        // A light sync is enough because only the verb and the reason change.
        SyncDisplayData();
    }

    private void OnRipe()
    {
        DisplayData.InteractionVerb = EInteractionVerb.Gather;
        DisplayData.BlockedReason = EInteractionBlockedReason.None;
        SyncDisplayData();
        _isRipe = true;
    }

    public override void OnBeginUse(WorldItemInteractServer player)
    {
        // Before ripening, AU still accepts the request, but nothing happens. The base is not
        // called, so OnBeginUseEvent listeners are not raised.
        if (!_isRipe)
        {
            return;
        }
        System.Collections.Generic.List<ItemInstance> items = LootCalculator.Instance.RollConfig(LootConfig);

        for (int i = 0; i < items.Count; i++)
        {
            GlobalItemManager.Instance.GiveItem(items[i].Item, items[i].StackSize, player.GetComponentByInterface<Assets.Scripts.Core.IStorable>());
        }
        Singleton<NetworkManager>.Instance.NetDestroy(networkView);
    }
}
