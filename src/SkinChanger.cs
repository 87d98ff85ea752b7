/*
 * Lets a character's owner pick a skin material or a beard through the server, which rebroadcasts
 * the choice to every peer. The owner calls ChangeSkinOwner or ChangeBeardOwner, which send an RPC
 * to the server. The server checks the sender, drops earlier buffered calls and sends a buffered
 * RPC to all, so late joiners get only the latest choice. The chosen skin index is kept so Reapply
 * can restore it.
 */
using UnityEngine;
using System.Linq;
using uLink;

[ExecuteInEditMode]
public class SkinChanger : HurtMonoBehavior
{
    public SkinnedMeshRenderer[] SkinMeshPieces;
    public SkinnedMeshRenderer[] HairMeshPieces;
    public Material[] SkinMaterials;
    public Material[] HairMaterials;
    public Material DefaultMaterial;
    public Material DefaultHairMaterial;
    public ECharacterMeshBodyPartItem[] BeardCodes;

    private int _currentSkin;

    public void Awake()
    {
        // Replaces whatever was assigned with every child renderer whose shared material is
        // DefaultHairMaterial.
        HairMeshPieces = GetComponentsInChildren<SkinnedMeshRenderer>().Where(x => x.sharedMaterial == DefaultHairMaterial).ToArray();
    }

    public void OnNetInstantiate()
    {
        _currentSkin = 0;
    }

    [uLink.RPC]
    public void ChangeSkinServer(int skin, NetworkMessageInfo info)
    {
        // Only an admin who also owns this object's network view may change the skin. Anyone else
        // is ignored without a message.
        if (!Singleton<GameManager>.Instance.GetIdentity(info.sender).IsAdmin) return;
        if (info.sender != networkView.owner)
        {
            return;
        }
        if (skin < 0 || skin >= SkinMaterials.Length)
        {
            Debug.Log("Skin index out of range");
            return;
        }
        
        // Removing the old buffered ChangeSkin calls first keeps a single buffered change instead
        // of a growing list.
        RemoveRPCsByName("ChangeSkin");
        this.RPC("ChangeSkin", RPCMode.AllBuffered, skin);
    }

    [uLink.RPC]
    public void ChangeSkin(int skin)
    {
        // skin must be a valid index into SkinMaterials. Both request paths check the range before
        // sending.
        for (int i = 0; i < SkinMeshPieces.Length; i++)
        {
            SkinMeshPieces[i].material = SkinMaterials[skin];
        }
        _currentSkin = skin;
    }

    public void ChangeSkinOwner(int skin)
    {
        if (skin < 0 || skin >= SkinMaterials.Length)
        {
            Debug.Log("Skin index out of range");
            return;
        }
        this.RPC("ChangeSkinServer", RPCMode.Server, skin);
    }

    [uLink.RPC]
    public void ChangeBeardServer(int itemCode, int color, NetworkMessageInfo info)
    {
        if (info.sender != networkView.owner)
        {
            return;
        }
        RemoveRPCsByName("ChangeBeard");
        this.RPC("ChangeBeard", RPCMode.AllBuffered, itemCode, color);
    }

    [uLink.RPC]
    public void ChangeBeard(int itemCode, int color)
    {
        Debug.Log("Changing hair to item " + (ECharacterMeshBodyPartItem)itemCode);
        GetComponent<CharacterMeshManager>().SetBodyPartVisible(ECharacterMeshBodyPart.Beard, (ECharacterMeshBodyPartItem)itemCode, true, color);
    }

    public void ChangeBeardOwner(int itemCode, int color)
    {
        // itemCode is an index into BeardCodes. The enum value found there is what gets sent, as
        // an int.
        this.RPC("ChangeBeardServer", RPCMode.Server, (int)BeardCodes[itemCode], color);
    }

    internal void Reapply()
    {
        ChangeSkin(_currentSkin);
    }
}
