/*
 * Port settings: link type, item slot range, fluid type, input flag, handler, index, cell,
 * direction and whether a connection is required.
 */
using System;
using UnityEngine;

[Serializable]
public class ResourcePortData
{
    public EResourceLinkType LinkType;
    public int MinItemSlot;
    public int MaxItemSlot;
    public EEntityFluidEffectType FluidType;
    public bool InputSlot;
    public MonoBehaviour Handler;
    public int PortIndex;
    
    public long PortCell;
    public byte DirectionKey;

    public bool RequiresConnection = true;
}
