/*
 * Controls which registered meshes of a character are active. In Awake, every child registration
 * component, inactive ones included, registers itself and fills the body-part and attachment
 * lists. Each body part then tracks one shown item and its material index in _shownItems, with
 * _defaultItems as its fallback. SetBodyPartVisible and SetAttachmentVisible change the meshes and
 * these maps together, and CopyToRagdoll replays one manager's maps onto another through those
 * same two methods.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps a character's clothing and body meshes. Each body part shows one item at a time, falling
/// back to its default item; attachments (held tools, backpack) are shown or hidden on their own.
/// Hidden meshes are parked in DisabledTransformStore.
/// </summary>
public class CharacterMeshManager : MonoBehaviour
{
    /// <summary>
    /// All meshes registered for one attachment; they are always shown or hidden together.
    /// </summary>
    private readonly Dictionary<ECharacterMeshAttachment, List<RegisterCharacterMesh>> _attachments =
        new Dictionary<ECharacterMeshAttachment, List<RegisterCharacterMesh>>(new EECharacterMeshAttachmentComparer());
    /// <summary>
    /// Records visibility requests, not mesh state, so an attachment with no registered meshes can
    /// still be listed; CopyToRagdoll reads it.
    /// </summary>
    private readonly HashSet<ECharacterMeshAttachment> _visibleAttachments = new HashSet<ECharacterMeshAttachment>(new EECharacterMeshAttachmentComparer());
    private readonly Dictionary<ECharacterMeshBodyPart, List<RegisterBodyPartMesh>> _bodyParts =
        new Dictionary<ECharacterMeshBodyPart, List<RegisterBodyPartMesh>>(new ECharacterMeshBodyPartComparer());
    private readonly Dictionary<ECharacterMeshBodyPart, ECharacterMeshBodyPartItem> _defaultItems =
        new Dictionary<ECharacterMeshBodyPart, ECharacterMeshBodyPartItem>(new ECharacterMeshBodyPartComparer());
    /// <summary>
    /// For each part, the item shown and the material index it was shown with; a part missing from
    /// this map shows nothing.
    /// </summary>
    private readonly Dictionary<ECharacterMeshBodyPart, KeyValuePair<ECharacterMeshBodyPartItem, int>> _shownItems =
        new Dictionary<ECharacterMeshBodyPart, KeyValuePair<ECharacterMeshBodyPartItem, int>>(new ECharacterMeshBodyPartComparer());

    private void Awake()
    {
        // Passing true includes inactive children, so meshes that start disabled in the prefab
        // still register.
        foreach (RegisterBodyPartMesh mesh in GetComponentsInChildren<RegisterBodyPartMesh>(true))
        {
            mesh.Register(this);
        }
        foreach (RegisterCharacterMesh mesh in GetComponentsInChildren<RegisterCharacterMesh>(true))
        {
            mesh.Register(this);
        }
    }

    /// <summary>
    /// A default item stays shown as the prefab has it; every other item is parked.
    /// </summary>
    public void RegisterBodyPartConfig(RegisterBodyPartMesh mesh, bool isDefault)
    {
        List<RegisterBodyPartMesh> meshes;
        if (!_bodyParts.TryGetValue(mesh.BodyPart, out meshes))
        {
            _bodyParts[mesh.BodyPart] = meshes = new List<RegisterBodyPartMesh>();
        }
        meshes.Add(mesh);
        if (isDefault)
        {
            // The default item starts out as the shown item with material index 0.
            _defaultItems[mesh.BodyPart] = mesh.ItemCode;
            _shownItems[mesh.BodyPart] = new KeyValuePair<ECharacterMeshBodyPartItem, int>(mesh.ItemCode, 0);
        }
        else
        {
            mesh.Disable();
        }
    }

    public void RegisterMeshAttachment(RegisterCharacterMesh mesh, ECharacterMeshAttachment attachment)
    {
        List<RegisterCharacterMesh> meshes;
        if (!_attachments.TryGetValue(attachment, out meshes))
        {
            _attachments[attachment] = meshes = new List<RegisterCharacterMesh>();
        }
        meshes.Add(mesh);
    }

    public void SetAttachmentVisible(ECharacterMeshAttachment attachment, bool visible)
    {
        if (visible)
        {
            _visibleAttachments.Add(attachment);
        }
        else
        {
            _visibleAttachments.Remove(attachment);
        }
        List<RegisterCharacterMesh> meshes;
        if (_attachments.TryGetValue(attachment, out meshes))
        {
            foreach (RegisterCharacterMesh mesh in meshes)
            {
                // Storing a transform parks it, so the stored flag is the inverse of visible.
                Singleton<DisabledTransformStore>.Instance.SetStored(mesh.transform, !visible);
            }
        }
    }

    /// <summary>
    /// Showing an item replaces whatever the part showed. Hiding the shown item brings back the
    /// part's default item, or leaves the part empty when it has none (a beard).
    /// </summary>
    public void SetBodyPartVisible(ECharacterMeshBodyPart part, ECharacterMeshBodyPartItem item, bool visible, int materialIndex)
    {
        if (visible)
        {
            ShowItem(part, item, materialIndex);
            return;
        }
        KeyValuePair<ECharacterMeshBodyPartItem, int> shown;
        // Hiding an item that is not the one shown, or hiding on a part that shows nothing,
        // changes nothing; hiding a hat while a helmet is shown leaves the helmet.
        if (!_shownItems.TryGetValue(part, out shown) || shown.Key != item)
        {
            return;
        }
        ECharacterMeshBodyPartItem defaultItem;
        // The defaultItem != item test stops the default from re-showing itself when the default
        // is the item being hidden; in that case the part is emptied.
        if (_defaultItems.TryGetValue(part, out defaultItem) && defaultItem != item)
        {
            ShowItem(part, defaultItem, 0);
        }
        else
        {
            // This lookup cannot miss, because a part enters _shownItems only through registration
            // or ShowItem, and both require its list.
            foreach (RegisterBodyPartMesh mesh in _bodyParts[part])
            {
                mesh.Disable();
            }
            _shownItems.Remove(part);
        }
    }

    private void ShowItem(ECharacterMeshBodyPart part, ECharacterMeshBodyPartItem item, int materialIndex)
    {
        List<RegisterBodyPartMesh> meshes;
        if (!_bodyParts.TryGetValue(part, out meshes))
        {
            // An unregistered part is left untouched, and no shown item is recorded for it.
            return;
        }
        bool baseSkin = false;
        foreach (RegisterBodyPartMesh mesh in meshes)
        {
            // Several meshes may share one item code; all of them are enabled with the same
            // material index.
            if (mesh.ItemCode == item)
            {
                mesh.Enable(materialIndex);
                baseSkin |= mesh.IsBaseSkin;
            }
            else
            {
                mesh.Disable();
            }
        }
        _shownItems[part] = new KeyValuePair<ECharacterMeshBodyPartItem, int>(item, materialIndex);
        // Skin meshes take the player's skin, not the item's material.
        SkinChanger skin = GetComponent<SkinChanger>();
        // Reapply runs after the loop so the skin reaches every base-skin mesh that was just
        // enabled.
        if (baseSkin && skin != null)
        {
            skin.Reapply();
        }
    }

    /// <summary>
    /// Dresses the ragdoll as this character is dressed.
    /// </summary>
    public void CopyToRagdoll(CharacterMeshManager ragdoll)
    {
        // ToList takes the difference first, because SetAttachmentVisible edits the ragdoll's set
        // during the loop. Attachments visible only on the ragdoll are hidden; then all of this
        // character's attachments are shown.
        foreach (ECharacterMeshAttachment attachment in ragdoll._visibleAttachments.Except(_visibleAttachments).ToList())
        {
            ragdoll.SetAttachmentVisible(attachment, false);
        }
        foreach (ECharacterMeshAttachment attachment in _visibleAttachments)
        {
            ragdoll.SetAttachmentVisible(attachment, true);
        }
        // Copied with ToList because hiding edits the ragdoll's map. A part empty here is hidden
        // on the ragdoll, which then falls back to its own default item if it has one.
        foreach (KeyValuePair<ECharacterMeshBodyPart, KeyValuePair<ECharacterMeshBodyPartItem, int>> shown in ragdoll._shownItems.ToList())
        {
            if (!_shownItems.ContainsKey(shown.Key))
            {
                ragdoll.SetBodyPartVisible(shown.Key, shown.Value.Key, false, 0);
            }
        }
        foreach (KeyValuePair<ECharacterMeshBodyPart, KeyValuePair<ECharacterMeshBodyPartItem, int>> shown in _shownItems)
        {
            // Each shown part is then forced onto the ragdoll, material index included, replacing
            // what the ragdoll showed.
            ragdoll.SetBodyPartVisible(shown.Key, shown.Value.Key, true, shown.Value.Value);
        }
    }
}
