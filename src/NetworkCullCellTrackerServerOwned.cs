/*
 * Places a server-owned object, and any nested child views, in the network group of the cell it
 * occupies, returning 20 from each SlowUpdate. LastGroupId is published for player trackers that
 * use this object as their parent.
 */
using UnityEngine;
using uLink;
using System;

public class NetworkCullCellTrackerServerOwned : SlowUpdater  {
    private Transform _transform;
    private NestedNetworkViews _nestedViews;

    public int LastGroupId;

    public void Awake() {
        _transform = transform;
        _nestedViews = GetComponent<NestedNetworkViews>();
    }

    public override float SlowUpdate(float tickSizes) {
        Vector3 refPosition = _transform.position;

        int groupId = Singleton<NetworkCullManager>.Instance.GetGroupByPosition(refPosition);

        // Group ids outside 0 to 32767 mean the object has left the grid; it is network-destroyed
        // and LastGroupId keeps its previous value.
        if (groupId > 32767 || groupId < 0) {
            //this object doesn't belong in a cell
            Singleton<NetworkManager>.Instance.NetDestroy(networkView);
            Debug.LogWarning("Object outside normal cell positions " + refPosition);
            return 10f; //protect from insane warning spiral
        }

        LastGroupId = groupId;

        Singleton<NetworkManager>.Instance.SetObjectGroup(this.networkView, groupId);

        if (_nestedViews != null) {
            // Relies on ChildViews being filled whenever NestedNetworkViews is present, which its
            // server instantiation does.
            for (int i = 0; i < _nestedViews.ChildViews.Length; i++) {
                Singleton<NetworkManager>.Instance.SetObjectGroup(_nestedViews.ChildViews[i], groupId);
            }
        }

        return 20;
    }


}
