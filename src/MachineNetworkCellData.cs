/*
 * Pipe cell: link type, open flags for the six sides, and traversal cost.
 */
using System;

[Serializable]
public class MachineNetworkCellData
{
    public EResourceLinkType LinkType;
    public bool[] AdjacentConnections = new bool[6];
    public float Cost = 1f;
}
