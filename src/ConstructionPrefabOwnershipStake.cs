using System.Collections.Generic;
using UnityEngine;

public class ConstructionPrefabOwnershipStake : ConstructionPrefabGroundPlacement
{
    public override bool HasBuildAuthority()
    {
        OwnershipStake result;
        Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionManager.GetOwnershipCell(this._targetAttachmentPoint.Position), out result);
        if (!((UnityEngine.Object) result == (UnityEngine.Object) null))
        {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Land Already Claimed", this.networkView.owner);
            return false;
        }
        return true;
    }

    protected override void PostDeploy(List<GameObject> deployedObjects)
    {
        if (deployedObjects.Count != 1)
            return;
        OwnershipStake component = deployedObjects[0].GetComponent<OwnershipStake>();
        if (!((UnityEngine.Object) component != (UnityEngine.Object) null))
            return;
        component.Authorize(Singleton<GameManager>.Instance.GetIdentity(this.OwnerPlayer.uLinkNetworkView().owner), this.OwnerPlayer.gameObject);
    }
}
