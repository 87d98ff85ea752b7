/*
 * Ground-placed ownership stake: it replaces the authority rule so that a stake can only go into
 * an unclaimed ownership cell, and after deploying it authorizes the placing player on the new
 * stake.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionPrefabOwnershipStake : ConstructionPrefabGroundPlacement
{
    public override bool HasBuildAuthority()
    {
        OwnershipStake existingStake;
        // Any existing stake in the target's ownership cell blocks placement, even the player's
        // own, and RequiresAuthority is not consulted.
        Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionManager.GetOwnershipCell(this._targetAttachmentPoint.Position), out existingStake);
        if (existingStake != null)
        {
            // Deploy then also sends its own "No Build Permission" alert, so the player receives
            // both messages.
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Land Already Claimed", this.networkView.owner);
            return false;
        }
        return true;
    }

    protected override void PostDeploy(List<GameObject> deployedObjects)
    {
        // Authorization happens only when exactly one active object was deployed and that object
        // carries an OwnershipStake.
        if (deployedObjects.Count != 1)
            return;
        OwnershipStake stake = deployedObjects[0].GetComponent<OwnershipStake>();
        if (stake == null)
            return;
        // The identity comes from the owner player's network view, and the player's object is
        // passed along with it.
        stake.Authorize(Singleton<GameManager>.Instance.GetIdentity(this.OwnerPlayer.uLinkNetworkView().owner), this.OwnerPlayer.gameObject);
    }
}
