/*
 * Receives player RPCs on a remote player's copy and forwards each one, with its arguments, to the
 * same-named method on a component of this GameObject. The components are fetched once in Awake,
 * so all of them must already be on this GameObject.
 */
using uLink;

// ReSharper disable once CheckNamespace
public class PlayerProxyRPCRouter : HurtMonoBehavior
{
  private NetworkEntityManagerPlayerProxy _entityManager;
  private VoiceChatWorker _voiceChat;
  private DisplayProxyName _proxyName;
  private PlayerAudioManager _audioManager;
  private SkinChanger _skinChanger;
  private EmoteManagerProxy _emoteManager;

  public void Awake()
  {
    this._entityManager = this.GetComponent<NetworkEntityManagerPlayerProxy>();
    this._proxyName = this.GetComponent<DisplayProxyName>();
    this._voiceChat = this.GetComponent<VoiceChatWorker>();
    this._audioManager = this.GetComponent<PlayerAudioManager>();
    this._skinChanger = this.GetComponent<SkinChanger>();
    this._emoteManager = this.GetComponent<EmoteManagerProxy>();
  }

  /// <summary>
  /// The entity-manager RPCs pass the message info through unchanged.
  /// </summary>
  [RPC]
  public void P(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.P(stream, info);
  }

  [RPC]
  public void T(int time, NetworkMessageInfo info)
  {
    this._entityManager.T(time, info);
  }

  [RPC]
  public void CUR(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.CUR(stream, info);
  }

  [RPC]
  public void NE(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.NE(stream, info);
  }

  [RPC]
  public void ReceiveFromServer(BitStream stream, NetworkMessageInfo info)
  {
    this._voiceChat.ReceiveFromServer(stream, info);
  }

  /// <summary>
  /// The name, audio, skin and emote RPCs carry no message info and forward only their own
  /// arguments.
  /// </summary>
  [RPC]
  public void UpdateName(string playerName)
  {
    this._proxyName.UpdateName(playerName);
  }

  [RPC]
  public void FX(byte code)
  {
    this._audioManager.FX(code);
  }

  [RPC]
  public void PF(byte type)
  {
    this._audioManager.PF(type);
  }

  [RPC]
  public void PS(byte type)
  {
    this._audioManager.PS(type);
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

  /// <summary>
  /// The start and end of an emote map to the proxy-side emote methods.
  /// </summary>
  [RPC]
  public void RPCStartEmote(EEmoteType type)
  {
    this._emoteManager.StartEmoteProxy(type);
  }

  [RPC]
  public void RPCEndEmote()
  {
    this._emoteManager.EndEmoteProxy();
  }
}
