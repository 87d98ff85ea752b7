using System;

using UnityEngine;
using uLink;
using Assets.Scripts.Core;

/// <summary>
/// The Base Modern Miner All Machines / Energy Processors Inherit from <br/>
/// This limits the types of input / outputs, and provides a common update function which governs power consumption <br/> 
/// </summary>
public abstract class BaseMachine : SlowUpdater, IResourcePortEndHandler, IResourcePortStartHandler, IMachine
{

    protected ConstructionAttachment _attachment;
    protected EntityStats _stats;
    protected IStorable _storage;
    protected IUsable Usable;

    protected BaseMachine()
    {
    }

    /// <summary>
    /// Accept an item into the machines storage
    /// </summary>
    /// <returns>The item if it could not be inserted, otherwise null.</returns>
    public virtual ItemInstance AcceptItem(ResourcePortData portData, ItemInstance item)
    {
        // The item may go only into the port's slot range. Null means it was stored; the same
        // instance comes back if it did not fit.
        if (!_storage.GiveItemServer(item, portData.MinItemSlot, portData.MaxItemSlot, false))
        {
            return item;
        }
        return null;
    }

    public virtual float AcceptLiquid(ResourcePortData portData, LiquidPacket packet)
    {
        if (_stats == null)
        {
            Debug.Log("Stats is null");
        }

        // A liquid type with no fluid effect on this machine is refused with 0.
        IEntityFluidEffect effect = _stats.GetFluidEffect(packet.Type);

        if (effect == null)
        {
            return 0f;
        }

        // Filling stops at the effect's maximum. For example, value 8, max 10 and packet 5 adds
        // only 2.
        if (effect.GetValue() + packet.Amount > effect.GetMaxValue())
        {
            float amountAdded = effect.GetMaxValue() - effect.GetValue();
            effect.AddValue(amountAdded, EntityEffectSourceData.None, false, false);
            return amountAdded;
        }
        else
        {
            effect.AddValue(packet.Amount, EntityEffectSourceData.None, false, false);
            return packet.Amount;
        }
    }

    public virtual void Awake()
    {
        _stats = GetComponent<EntityStats>();
        // Both are found by interface on this object. A missing storage is only logged here.
        _storage = this.GetComponentByInterface<IStorable>();
        Usable = this.GetComponentByInterface<IUsable>();

        if (_storage == null)
            Debug.Log("Couldnt find storage");

        _attachment = GetComponent<ConstructionAttachment>();

    }

    public virtual LiquidPacket GetLiquidPacket(ResourcePortData portData)
    {
        return null;
    }

    /// <summary>
    /// This function is called on the master version of any
    /// object when other computers become aware of it on the
    /// network. Calling RPC functions inside of this function
    /// replicates the invocation of that function to all the 
    /// computers that is "aware" of the object.
    /// </summary>
    public void Initialize()
    {
        // The server answers by running RequestInit.
        RPC("RequestInit", uLink.RPCMode.Server);
    }

    [uLink.RPC]
    public void RequestInit(uLink.NetworkMessageInfo info)
    {
        // Subclass state goes first, then storage, when present, is invalidated.
        InvalidateServer();

        if (_storage != null)
        {
            _storage.Invalidate(false);
        }
    }

    public virtual void RemoveLiquidPacket(ResourcePortData portData, LiquidPacket packet)
    {
    }

    public virtual void InvalidateServer()
    {
    }
    public abstract VoidEventHandler Invalidated { get; set; }

    public abstract bool GetPowered();

    public abstract void SetPowered(bool p);
}
