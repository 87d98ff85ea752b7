/*
 * Keeps a player subscribed to the network groups around them. SlowUpdate computes the 5×5 block
 * of grid cells around the player plus the parent tracker's cell, compares it with the active set,
 * and queues joins and delayed leaves. A cell that comes back before its leave fires, or drops out
 * before its join runs, just cancels the pending entry. Update then drains the queues one
 * operation per frame while the owner is connected. The tracker's own view is placed in the
 * parent's group.
 */
using UnityEngine;
using uLink;
using System.Collections.Generic;
using System;
using NetworkPlayer = uLink.NetworkPlayer;

public class NetworkCullCellTrackerPlayerOwned : SlowUpdater {

    private Transform _transform;
    private int[] _adjacentcyList;

    public HashSet<int> _activeCells;
    public HashSet<int> _newCells;

    private NetworkPlayer _owner;
    public bool DebugRemove;

    /// <summary>
    /// The tracker is by default a client owned object.
    /// Safeties are needed to ensure eventual consistency in all cases.
    /// 
    /// E.g the player needing to join multiple groups, or leaving groups never known to join.
    /// 
    /// A tracker has a parent (dynamic collider)
    /// </summary>
    private NetworkCullCellTrackerServerOwned _parentTracker;

    /// <summary>
    /// State of trackers tainted with time/PP
    /// </summary>
    public HashSet<int> _cellsToJoin;
    public Dictionary<int, float> _cellsToLeave;


    public float CellCooldownPeriod = 60;

    public NetworkCullCellTrackerPlayerOwned() {
        _activeCells = new HashSet<int>();
        _newCells = new HashSet<int>();
        _cellsToJoin= new HashSet<int>();
        _cellsToLeave = new Dictionary<int, float>();
    }

    public void Awake() {
        GridManager16 gridMan = Singleton<NetworkCullManager>.Instance.Grid;

        // Offsets for a 5x5 block, -2 to +2 on each axis, so adding them to a group id gives the
        // 25 surrounding ids.
        _adjacentcyList = new int[25];
        int k = 0;
        for (int i = -2; i <= 2; i++) {
            for (int j = -2; j <= 2; j++) {
                _adjacentcyList[k++] = gridMan.GetOffset(i, j);
            }
        }

        _transform = transform;

        // Only player-owned entities are valid here; a server-owned view makes Awake throw.
        _owner = networkView.owner;

        if (_owner == NetworkPlayer.server) {
            throw new System.Exception("Wrong script on server owned entity, use NetworkCullCellTrackerServerOwned");
        }
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="tickSizes">Also contains total elapsed time</param>
    /// <returns></returns>
    public override float SlowUpdate(float tickSizes) {
        Vector3 refPosition = _transform.position;

        int groupId = Singleton<NetworkCullManager>.Instance.GetGroupByPosition(refPosition);

        float currentTime = Time.time;
        int parentGroupId;
        // Without a parent, the extra cell is the player's own, which is already in the set.
        if (_parentTracker == null) {
            parentGroupId = groupId;
        } else {
            parentGroupId = _parentTracker.LastGroupId;
        }
        _newCells.Clear();

        //figure out subscriptions
        for (int i = 0; i < _adjacentcyList.Length; i++) {
            _newCells.Add(groupId + _adjacentcyList[i]);
        }

        //special needs of vehicles
        if (!_newCells.Contains(parentGroupId)) {
            // The parent's group is always kept, so the player stays subscribed to it even when it
            // lies outside the block.
            _newCells.Add(parentGroupId);
        }

        // Push cells no longer needed to cell leave list
        foreach (int cell in _activeCells) {
            if (!_newCells.Contains(cell)) {
                 
                try {
                    //has it been added recently? Has it been a target to leave
                    if (!_cellsToJoin.Remove(cell)) {
                        // A cell still queued to join is simply dropped from that queue; otherwise
                        // it is scheduled to leave after CellCooldownPeriod, so at time 100 with
                        // the default 60 it leaves at 160.
                        _cellsToLeave[cell] = currentTime + CellCooldownPeriod;
                    }
                }
                catch (Exception) {
                    _newCells.Add(cell); //Doesn't exist, restablish
                }
            }

        }

        // Push new entires to join list
        foreach (int cell in _newCells) {
            if (!_activeCells.Contains(cell)) {
                //if old route not flagged to leave, should join
                if (!_cellsToLeave.Remove(cell)) {
                    _cellsToJoin.Add(cell);
                }
            }
        }

        //Update the GID last of all we don't want to
        //overload anything.
        Singleton<NetworkManager>.Instance.SetObjectGroup(this.networkView, parentGroupId);


        //Swap state
        HashSet<int> temp = _activeCells;
        // Swapping the two sets reuses their storage; _newCells is cleared at the start of the
        // next call.
        _activeCells = _newCells;
        _newCells = temp;

        return 5;
    }

    public void Update() {
        //try clear the work queue as things become free.
        if (!_owner.isConnected) {
            return;
        }

        if (_cellsToLeave.Count > 0) {
            foreach (KeyValuePair<int, float> pair in _cellsToLeave) {
                // Only the first expired entry is handled, and the method returns right after
                // removing it, so the dictionary is never enumerated after it changes.
                if (pair.Value < Time.time) {
                    Singleton<NetworkManager>.Instance.RemovePlayerFromGroup(_owner, pair.Key);
                    _cellsToLeave.Remove(pair.Key);
                    return; //only one update per frame, avoid GCAlloc
                }
            }
        }

        // Checks if there's a queued loading job
        if (_cellsToJoin.Count > 0) {
            // Joins one queued cell per frame; leaves that expire in this frame take priority over
            // joins.
            var element = _cellsToJoin.GetEnumerator();
            element.MoveNext();

            Singleton<NetworkManager>.Instance.AddPlayerToGroup(_owner, element.Current);
            _cellsToJoin.Remove(element.Current);
            return; //only one update per frame, avoid GCAlloc
        }
    }

    public void SetParent(NetworkCullCellTrackerServerOwned parent) {
        _parentTracker = parent;
    }
}
