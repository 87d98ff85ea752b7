/*
 * Receives RPCs for a world item's proxy and forwards each one to the usable-device client or the
 * entity manager on this GameObject. Both are fetched once in Awake.
 */
using System;
using uLink;
using Object = UnityEngine.Object;
using Random = System.Random;

// ReSharper disable once CheckNamespace
public class WorldItemRPCRouter : HurtMonoBehavior
{
  private NetworkEntityManagerWorldItemProxy _entityManager;
  private BaseUsableDeviceClient _baseUsable;

  public void Awake()
  {
    this._entityManager = this.GetComponent<NetworkEntityManagerWorldItemProxy>();
    this._baseUsable = this.GetComponent<BaseUsableDeviceClient>();
  }

  /// <summary>
  /// The device handlers take only a stream or nothing at all.
  /// </summary>
  [RPC]
  public void SyncDD(BitStream stream)
  {
    this._baseUsable.SyncDD(stream);
  }

  [RPC]
  public void SyncDF(BitStream stream)
  {
    this._baseUsable.SyncDF(stream);
  }

  [RPC]
  public void UseDenied()
  {
    this._baseUsable.UseDenied();
  }

  /// <summary>
  /// The entity-manager handlers also pass the message info through.
  /// </summary>
  [RPC]
  public void P(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.P(stream, info);
  }

  [RPC]
  public void R(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.R(stream, info);
  }

  [RPC]
  public void CUR(BitStream stream, NetworkMessageInfo info)
  {
    this._entityManager.CUR(stream, info);
  }
}
