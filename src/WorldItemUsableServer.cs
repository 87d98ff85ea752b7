/*
 * Server logic for a world item pickup: using it moves everything from its storage into the user's
 * storage and then destroys it over the network. Until then the interaction display shows the
 * first slot's item icon and stack size, refreshed whenever the storage reports an invalidation.
 */
using Assets.Scripts.Core;
using UnityEngine;

[RequireComponent(typeof(BaseUsableDevice))]
public class WorldItemUsableServer : HurtMonoBehavior
{
    private IStorable _storage;

    private BaseUsableDevice _usable;

    public UnityEngine.Events.UnityAction UseActivatedServer;

    public void Start()
    {
        _storage = this.GetComponentByInterface<IStorable>();
        _storage.Invalidated += StorageOnInvalidated;

        _usable = GetComponent<BaseUsableDevice>();
        _usable.OnBeginUseEvent += OnBeginUseEvent;

        UpdateDisplayData();
    }

    private void OnBeginUseEvent(WorldItemInteractServer player)
    {
        if (_storage == null)
        {
            _storage = this.GetComponentByInterface<IStorable>();
        }
        _storage.GiveAllTo(player.GetComponentByInterface<IStorable>());
        Singleton<NetworkManager>.Instance.NetDestroy(networkView);
    }

    private void StorageOnInvalidated(IStorable sender, System.EventArgs eventArgs)
    {
        UpdateDisplayData();
    }

    private void UpdateDisplayData()
    {
        var firstSlot = _storage.GetSlot(0);
        // When GetSlot(0) returns null, the display data is left as it was.
        if (firstSlot == null) return;
        _usable.DisplayData.InteractionVerb = EInteractionVerb.ItemIconDefer;
        _usable.DisplayData.ItemIcon = (EItemCode)firstSlot.Item.ItemId;
        _usable.DisplayData.ItemStackSize = firstSlot.StackSize;
        _usable.SyncDisplayData(false);
    }
    
}
