/*
 * Relays alerts from the server to clients over uLink RPCs. The server-side methods send either
 * text or an item id with a count. The client-side handlers pass these to the AlertPanelManager
 * singleton, and item ids are turned back into items through GlobalItemManager.
 */
using Assets.Scripts.Core;

public class AlertManager : Singleton<AlertManager>
{
    public void GenericTextNotificationServer(string text, uLink.NetworkPlayer player)
    {
        // The server skips sending to itself and returns early when the target is the server
        // player.
        if (player == uLink.NetworkPlayer.server)
        {
            return;
        }
        RPC("GenericTextClient", player, text);
    }

    public void GenericTextNotificationServer(string text)
    {
        RPC("GenericTextClient", uLink.RPCMode.Others, text);
    }

    public void ItemReceivedServer(IItem item, int count, uLink.NetworkPlayer player)
    {
        RPC("ItemReceivedClient", player, item.ItemId, count);
    }

    [uLink.RPC]
    public void GenericTextClient(string text)
    {
        if (uLink.Network.isServer)
        {
            return;
        }
        Singleton<AlertPanelManager>.Instance.GenericTextAlert(text);
    }

    [uLink.RPC]
    public void ItemReceivedClient(int itemId, int count)
    {
        IItem item = Singleton<GlobalItemManager>.Instance.GetItem(itemId);
        Singleton<AlertPanelManager>.Instance.ItemReceivedAlert(item, count);
    }
}
