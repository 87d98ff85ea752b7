/*
 * Keeps a sparse grid of pipe cells and port endpoints keyed by packed cell ids, and routes liquid
 * through it. SendLiquidPacket floods outward from a source cell over mutually open pipe sides and
 * collects reachable input ports and open pipe ends. It then splits the packet evenly among them
 * over up to three passes, spawning or refreshing an exposed-pipe effect at each open end.
 * Registering a cell clears any leak effect there, and the effect reports its own expiry through
 * ExposedPipeExpiring.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MachineNetworkManager : Singleton<MachineNetworkManager>
{
    /// <summary>
    /// Pipe cells by packed cell id, holding the world-direction copies that RegisterCell makes.
    /// </summary>
    private readonly Dictionary<long, MachineNetworkCellData> _networkCellData;
    private readonly Dictionary<long, MachineNetworkEndPoint> _networkEndPoints;
    /// <summary>
    /// Leak effects keyed by the dangling cell they mark, so repeated sends refresh an effect
    /// instead of spawning duplicates.
    /// </summary>
    private readonly Dictionary<long, ExposedPipeEffect> _activeExposedPipes;
    /// <summary>
    /// Unit vector for each direction code used throughout; for example, code 0 is +z and code 3 is
    /// +y.
    /// </summary>
    public Vector3[] AdjacentListVectors;
    public readonly long[] AdjacentListOffsets;
    /// <summary>
    /// Opposite code for each code: 0 and 2, 1 and 3, 4 and 5, matching the paired vectors above.
    /// </summary>
    public readonly byte[] InverseAdjacentListCodes;
    /// <summary>
    /// Rotation for a leak effect, by the code of the direction it leaves in; each entry looks
    /// opposite to that code's direction vector.
    /// </summary>
    public Quaternion[] QuaternionCodeList;

    /// <summary>
    /// Search entry: a cell, the summed Cost of the cells entered to reach it, and the cell's data.
    /// </summary>
    private struct PipePathNode
    {
        public long Cell;
        public float Cost;
        public MachineNetworkCellData CellData;
    }

    /// <summary>
    /// Search sets shared across calls and cleared at the start of each send.
    /// </summary>
    private readonly Dictionary<long, PipePathNode> _openNodes;
    private readonly Dictionary<long, PipePathNode> _closedNodes;
    
    public MachineNetworkManager() {
        _openNodes = new Dictionary<long, PipePathNode>();
        _closedNodes = new Dictionary<long, PipePathNode>();

        _networkCellData = new Dictionary<long, MachineNetworkCellData>();
        _networkEndPoints = new Dictionary<long, MachineNetworkEndPoint>();
        _activeExposedPipes = new Dictionary<long, ExposedPipeEffect>();

        AdjacentListVectors = new Vector3[] {
            new Vector3(0, 0, 1), 
            new Vector3(0, -1, 0), 
            new Vector3(0, 0, -1), 
            new Vector3(0, 1, 0), 
            new Vector3(-1, 0, 0), 
            new Vector3(1, 0, 0), 
        };

        AdjacentListOffsets = new long[] {
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[0]),
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[1]),
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[2]),
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[3]),
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[4]),
            ConstructionManager.GetCellOffsetRaw(AdjacentListVectors[5]),
        };

        InverseAdjacentListCodes = new byte[] {
            2,
            3,
            0,
            1,
            5,
            4,
        };


        QuaternionCodeList = new Quaternion[] {
            Quaternion.LookRotation(Vector3.back),
            Quaternion.LookRotation(Vector3.up),
            Quaternion.LookRotation(Vector3.forward),
            Quaternion.LookRotation(Vector3.down),
            Quaternion.LookRotation(Vector3.right),
            Quaternion.LookRotation(Vector3.left),
        };
    }

    /// <summary>
    /// Returns the same packet object with Amount set to what was handed out. Returns null if the
    /// first cell in directionCode from sourceCell is neither a pipe opening back toward the source
    /// nor an endpoint, and requiresConnection is set.
    /// </summary>
    public LiquidPacket SendLiquidPacket(long sourceCell, byte directionCode, LiquidPacket packet, bool requiresConnection = true) {
        var endPoints = new List<LogicalResourceConnection>();
        // A neighbouring pipe only links back if it is open in the inverse direction; for example,
        // sending in code 0 needs code 2 open on the next cell.
        var inverseDirectionCode = InverseAdjacentListCodes[directionCode];

        //Flow from entity into first link
        {
            long cell = AddDirectionCode(sourceCell, directionCode);
            _closedNodes.Clear();
            _openNodes.Clear();
            MachineNetworkCellData cellData;
            if(!_networkCellData.TryGetValue(cell, out cellData) || !cellData.AdjacentConnections[inverseDirectionCode]) {
                MachineNetworkEndPoint endPoint;
                if(_networkEndPoints.TryGetValue(cell, out endPoint)) {
                    // An endpoint that is not an input receives nothing and is not listed.
                    if(endPoint.PortData.InputSlot) {
                        endPoints.Add(new LogicalResourceConnection() {
                            EndPoint = endPoint,
                        });
                    }
                } else {
                    if(requiresConnection)
                        return null;
                    endPoints.Add(new LogicalResourceConnection() {
                        DanglingCell = cell,
                        Direction = directionCode,
                    });
                }
            } else {
                //Add the first cell to the queue
                _openNodes.Add(cell, new PipePathNode() {
                    Cell = cell,
                    CellData = cellData,
                });
            }
        }

        //Calculate paths
        while(_openNodes.Count > 0) {
            // Nodes are not taken in cost order, so this is a flood fill; Cost records the length
            // of the first path that reached a cell.
            PipePathNode node = _openNodes.First().Value;
            _openNodes.Remove(node.Cell);

            for(byte i = 0; i < node.CellData.AdjacentConnections.Length; i++) {
                if(!node.CellData.AdjacentConnections[i])
                    continue;

                long adjacentCell = AddDirectionCode(node.Cell, i);
                MachineNetworkCellData adjacentCellData;
                byte adjacentCellInverseDirection = InverseAdjacentListCodes[i];
                // A side that opens onto a cell with no matching pipe ends the path there. A
                // registered input endpoint there is listed; a cell with no endpoint is treated as
                // an open end.
                if(!_networkCellData.TryGetValue(adjacentCell, out adjacentCellData) || !adjacentCellData.AdjacentConnections[adjacentCellInverseDirection]) {
                    //Avoids ending on same object
                    if(adjacentCell == sourceCell)
                        continue;


                    MachineNetworkEndPoint endPoint;
                    if(_networkEndPoints.TryGetValue(adjacentCell, out endPoint)) {
                        if(endPoint.PortData.InputSlot) {

                            endPoints.Add(new LogicalResourceConnection() {
                                EndPoint = endPoint,
                                Distance = node.Cost,
                            });
                        }
                    } else {
                        endPoints.Add(new LogicalResourceConnection() {
                            DanglingCell = adjacentCell,
                            Distance = node.Cost,
                            Direction = i,
                        });
                    }
                } else {
                    // Example: from the first pipe (Cost 0) into a cell with Cost 1 gives 1; the
                    // first cell's own cost is never added.
                    var newCost = node.Cost + adjacentCellData.Cost;
                    PipePathNode pathNode;
                    if(_openNodes.TryGetValue(adjacentCell, out pathNode))
                        continue;
                    if(_closedNodes.TryGetValue(adjacentCell, out pathNode))
                        continue;

                    _openNodes.Add(adjacentCell, new PipePathNode() {
                        Cell = adjacentCell,
                        Cost = newCost,
                        CellData = adjacentCellData,
                    });
                }
            }

            _closedNodes.Add(node.Cell, node);
        }

        //Distribute the liquids
        float totalCost = 0;
        for(int i = 0; i < endPoints.Count; i++)
            totalCost += endPoints[i].Distance;

        var startingTotalAmount = packet.Amount;

        //Accept liquid packet on endpoints
        var totalAmount = startingTotalAmount;
        const int maxAttempts = 3;
        // Each pass splits the amount still undelivered evenly over the entries left in the list.
        // With no entries, nothing is delivered and the packet returns with Amount 0.
        for(int attemptsRemaining = 0; attemptsRemaining < maxAttempts; attemptsRemaining++) {
            float currentAmount = totalAmount;
            // Example: 90 units over 3 entries gives 30 each. An input that takes only 10 is
            // dropped from the list, and the remainder is split again in the next pass.
            float totalCostForPacket = currentAmount / endPoints.Count;
            for(int i = 0; i < endPoints.Count; i++) {
                var endPoint = endPoints[i];
                if(endPoint.EndPoint == null) { //Dangling endpoint
                    // Effects are only spawned or refreshed on the first pass.
                    if(attemptsRemaining == 0) {
                        ExposedPipeEffect eff;
                        if(_activeExposedPipes.TryGetValue(endPoint.DanglingCell, out eff)) {
                            eff.Refresh();
                        } else {
                            GameObject effect = Singleton<NetworkManager>.Instance.NetInstantiate("ExposedPipeEffectObject", 
                                ConstructionManager.GetVectorFromCell(endPoint.DanglingCell), 
                                QuaternionCodeList[endPoint.Direction], 
                                GameManager.GetSceneTime());
                            eff = effect.GetComponent<ExposedPipeEffect>();
                            _activeExposedPipes[endPoint.DanglingCell] = eff;
                            eff.Refresh();
                        }
                    }

                    // An open end takes its share out of the remaining amount on every pass, so
                    // that share counts as handed out.
                    totalAmount -= totalCostForPacket;
                    continue;
                }

                packet.Amount = totalCostForPacket;
                var accepted = endPoint.EndPoint.Handler.AcceptLiquid(endPoint.EndPoint.PortData, packet);
                // A handler that takes less than its share is dropped from later passes; i-- keeps
                // the loop on the entry that shifted into this index.
                if(accepted < totalCostForPacket) {
                    //remove the thing as valid endpoint
                    endPoints.RemoveAt(i);
                    i--;
                }
                totalAmount -= accepted;
            }

            // Stops early once less than one unit remains undelivered.
            if(totalAmount < 1)
                break;
        }

        // The returned amount includes the shares counted against open ends.
        packet.Amount = startingTotalAmount - totalAmount;
        return packet;
    }

    public void RegisterCell(MachineNetworkCellData data, long cell, Quaternion rotation) {
        // Only the open sides are copied, rotated into world codes, so the passed template is left
        // unchanged; LinkType and Cost keep their defaults.
        var newData = new MachineNetworkCellData();
        for(byte i = 0; i < data.AdjacentConnections.Length; i++) {
            if(!data.AdjacentConnections[i])
                continue;
            newData.AdjacentConnections[RotateDirectionKey(i, rotation)] = true;
        }

        _networkCellData[cell] = newData;

        //Handle Exposed Pipe Destruction
        ExposedPipeEffect eff;
        // A pipe now filling this cell removes any leak effect that marked it as an open end.
        if(_activeExposedPipes.TryGetValue(cell, out eff)) {
            eff.Destroy();
        }
    }

    public void UnRegisterCell(long cell) {
        _networkCellData.Remove(cell);
    }

    public byte RotateDirectionKey(byte key, Quaternion rotation) {
        Vector3 direction = (rotation * AdjacentListVectors[key]);
        return GetDirectionKeyFromVector(direction);
    }
    /// <summary>
    /// Checks x, then y, then z, and returns the first axis whose component goes past plus or minus
    /// 0.1; a vector with no such component returns 0.
    /// </summary>
    public static byte GetDirectionKeyFromVector(Vector3 key) {
        if(key.x > 0.1)
            return (byte)EAdjacentListCodes.adjRight;
        if(key.x < -0.1)
            return (byte)EAdjacentListCodes.adjLeft;

        if(key.y > 0.1)
            return (byte)EAdjacentListCodes.adjUp;
        if(key.y < -0.1)
            return (byte)EAdjacentListCodes.adjDown;

        if(key.z > 0.1)
            return (byte)EAdjacentListCodes.adjFront;
        if(key.z < -0.1)
            return (byte)EAdjacentListCodes.adjBack;

        return 0;
    }

    public void RegisterEndPoint(MachineNetworkEndPoint data, long cell) {
        _networkEndPoints[cell] = data;
    }

    public void UnRegisterEndPoint(long cell) {
        _networkEndPoints.Remove(cell);
    }

    public long AddDirectionCode(long cell, byte directionCode) {
        // Converts both cell ids to positions, adds them, and packs the sum back into a cell id.
        return ConstructionManager.GetCell(ConstructionManager.GetVectorFromCell(cell) + ConstructionManager.GetVectorFromCell(AdjacentListOffsets[directionCode]));
    }

    public long AddInverseDirectionCode(long cell, byte directionCode) {
        return AddDirectionCode(cell, InverseAdjacentListCodes[directionCode]);
    }

    public void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        foreach(var ep in _networkEndPoints) {
            Gizmos.DrawCube(ConstructionManager.GetVectorFromCell(ep.Key), Vector3.one * 0.3f);
        }
    }

    public void ExposedPipeExpiring(ExposedPipeEffect effect) {
        // Looks up the effect by the cell of its position, which is where it was spawned from the
        // dangling cell.
        _activeExposedPipes.Remove(ConstructionManager.GetCell(effect.transform.position));
    }

    /// <summary>
    /// Only the maps are reset; the leak effect objects themselves are not destroyed here.
    /// </summary>
    public void ClearData() {
        _networkCellData.Clear();
        _networkEndPoints.Clear();
        _activeExposedPipes.Clear();
    }
}
