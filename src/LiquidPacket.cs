/*
 * Quantity of one fluid type moved through the pipe network.
 */
using System;

public class LiquidPacket
{
    public float Amount;
    public EEntityFluidEffectType Type;
}
