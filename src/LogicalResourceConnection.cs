/*
 * Result of a pipe search: an endpoint, or a dangling cell with its direction, plus the path cost.
 */
using System.Collections.Generic;

public class LogicalResourceConnection
{
    public long DanglingCell;
    public byte Direction;
    public MachineNetworkEndPoint EndPoint;
    public List<EEntityFluidEffectType> TypeBlacklist;
    public List<EEntityFluidEffectType> TypeWhiteList;
    public float Distance;
}
