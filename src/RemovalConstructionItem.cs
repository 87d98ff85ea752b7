/*
 * Construction tool that removes a structure attachment instead of placing one. Deploy validates
 * the ghost's position, then requires a registered removal point at the target cell and build
 * authority. It then has the structure remove the attachment, resets targeting, hides the ghost
 * and gives any returned item to the owner's inventory. Build authority is open where no ownership
 * stake covers the cell; otherwise it is limited to the stake's authorized players.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.Core;

public class RemovalConstructionItem : ConstructionPrefab {
    public RemovalConstructionItem() {}

	public override bool Deploy() {
		_validPosition = ValidatePosition(_transform.position, _transform.rotation);
		if(!IsValidPosition()) {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/Invalid Placement Location", networkView.owner);
            return false;
        }

        StructureAttachmentPoint structurePoint;
        if( !Singleton<ConstructionManager>.Instance.AttachmentPoints[EStructureAttachmentPointType.RemovalPoint].TryGetValue(ConstructionManager.GetCell(_targetAttachmentPoint.Position), out structurePoint)) {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Invalid Removal Point", networkView.owner);
            return false;
        }

        var playerInventory = OwnerPlayer.gameObject.GetComponentByInterface<Assets.Scripts.Core.IStorable>();

       
        if(!HasBuildAuthority()) {
            Singleton<AlertManager>.Instance.GenericTextNotificationServer("Alerts/No Build Permission", networkView.owner);
            return false;
        }

        // Other clients, apart from the owner, are told to hide the target before the server
        // removes it.
        RPC("HideOwner", uLink.RPCMode.OthersExceptOwner, _targetAttachmentPoint.Position);
        ItemInstance returnItem = structurePoint.Structure.RemoveAttachmentServer(_targetAttachmentPoint.Position);

        // Targeting state is reset, so the next Deploy needs a newly chosen and validated point.
        _targetAttachmentPoint = default(AttachmentPoint);
        _collisionClear = 0;
        _frameCollide = true;
        _validPosition = false;

        GhostVersion.SetActive(false);


        // Removal may return no item; only a non-null result is given to the inventory.
        if(returnItem !=null) {
            Singleton<GlobalItemManager>.Instance.GiveItem(returnItem.Item, returnItem.StackSize, playerInventory);
        }
        return true;
	}

    public override bool HasBuildAuthority() {
        OwnershipStake ownershipStake;
        Singleton<ConstructionManager>.Instance.OwnershipCells.TryGetValue(ConstructionManager.GetOwnershipCell(_targetAttachmentPoint.Position), out ownershipStake);

        // With no stake at the ownership cell, anyone may remove.
        if(ownershipStake == null)
            return true;

        var attemptingPlayer = Singleton<GameManager>.Instance.GetIdentity(networkView.owner);
        
        if(ownershipStake.AuthorizedPlayers.Contains(attemptingPlayer))
            return true;
        
        return false;
    }
}
