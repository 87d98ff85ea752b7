/*
 * Receives player RPCs on the server's copy of a player and forwards each one to a component on
 * this GameObject. The targets are the entity manager, inventory, stats, voice chat, workbench,
 * emotes and skin changer, each fetched once in Awake. Most handlers pass NetworkMessageInfo along
 * unchanged; the emote handlers drop it.
 */
using uLink;

// ReSharper disable once CheckNamespace
public class PlayerServerRPCRouter : HurtMonoBehavior
{
  private NetworkEntityManagerPlayerServer _entityManager;
  private Inventory _inventory;
  private PlayerStatManager _statManager;
  private VoiceChatServer _voiceChatServer;
  private WorkbenchLocal _workbench;
  private EmoteManagerServer _emoteManager;
  private SkinChanger _skinChanger;

  /// <summary>
  /// Each target must be on this GameObject, because GetComponent leaves the field null otherwise.
  /// </summary>
  public void Awake()
  {
    this._entityManager = this.GetComponent<NetworkEntityManagerPlayerServer>();
    this._inventory = this.GetComponent<Inventory>();
    this._statManager = this.GetComponent<PlayerStatManager>();
    this._voiceChatServer = this.GetComponent<VoiceChatServer>();
    this._workbench = this.GetComponent<WorkbenchLocal>();
    this._emoteManager = this.GetComponent<EmoteManagerServer>();
    this._skinChanger = this.GetComponent<SkinChanger>();
  }

  /// <summary>
  /// The entity-manager handlers forward the stream and message info untouched.
  /// </summary>
  [RPC]
  public void C(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.C(stream, info);
  }

  [RPC]
  public void RQ(NetworkMessageInfo info)
  {
    this._entityManager.RQ(info);
  }

  /// <summary>
  /// The inventory handlers all pass the message info on, and the ones with a stream pass that
  /// stream as well.
  /// </summary>
  [RPC]
  public void SaveSpawnItems(NetworkMessageInfo info)
  {
    this._inventory.SaveSpawnItems(info);
  }

  [RPC]
  public void RPCDropSlot(BitStream stream, NetworkMessageInfo info)
  {
    this._inventory.RPCDropSlot(stream, info);
  }

  [RPC]
  protected void RPCSplitSlot(BitStream stream, NetworkMessageInfo info)
  {
    this._inventory.RPCSplitSlot(stream, info);
  }

  [RPC]
  protected void RPCMoveItem(BitStream stream, NetworkMessageInfo info)
  {
    this._inventory.RPCMoveItem(stream, info);
  }

  [RPC]
  protected void RPCAutoMoveItem(BitStream stream, NetworkMessageInfo info)
  {
    this._inventory.RPCAutoMoveItem(stream, info);
  }

  [RPC]
  public void SaveSpawnpoint(NetworkMessageInfo info)
  {
    this._statManager.SaveSpawnpoint(info);
  }

  [RPC]
  public void SendToServer(BitStream stream, NetworkMessageInfo info)
  {
    this._voiceChatServer.SendToServer(stream, info);
  }

  /// <summary>
  /// The workbench handlers are virtual, so a subclass can route them elsewhere.
  /// </summary>
  [RPC]
  public virtual void RPCClientRequestUpdate(NetworkMessageInfo info)
  {
    this._workbench.RPCClientRequestUpdate(info);
  }

  [RPC]
  public virtual void RPCSetRecipeIndex(int value, NetworkMessageInfo info)
  {
    this._workbench.RPCSetRecipeIndex(value, info);
  }

  [RPC]
  public virtual void RPCStartCraftingSelected(NetworkMessageInfo info)
  {
    this._workbench.RPCStartCraftingSelected(info);
  }

  [RPC]
  public virtual void RPCCancelItem(int itemIndex, NetworkMessageInfo info)
  {
    this._workbench.RPCCancelItem(itemIndex, info);
  }

  [RPC]
  public virtual void NE(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.NE(stream, info);
  }

  /// <summary>
  /// The message info is received but not passed on; the emote manager gets only the type.
  /// </summary>
  [RPC]
  public virtual void RPCStartEmote(EEmoteType type, NetworkMessageInfo info)
  {
    this._emoteManager.BeginEmoteServer(type);
  }

  /// <summary>
  /// Ending an emote through this RPC always passes false to EndEmoteServer.
  /// </summary>
  [RPC]
  public virtual void RPCEndEmote(NetworkMessageInfo info)
  {
    this._emoteManager.EndEmoteServer(false);
  }

  /// <summary>
  /// The owner's skin and beard requests, and the server's own copy of the buffered result.
  /// </summary>
  [RPC]
  public void ChangeSkinServer(int skin, NetworkMessageInfo info)
  {
    this._skinChanger.ChangeSkinServer(skin, info);
  }

  [RPC]
  public void ChangeBeardServer(int itemCode, int color, NetworkMessageInfo info)
  {
    this._skinChanger.ChangeBeardServer(itemCode, color, info);
  }

  [RPC]
  public void ChangeSkin(int skin)
  {
    this._skinChanger.ChangeSkin(skin);
  }

  [RPC]
  public void ChangeBeard(int itemCode, int color)
  {
    this._skinChanger.ChangeBeard(itemCode, color);
  }
}
