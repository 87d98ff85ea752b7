/*
 * Registers this object's paintable renderers and, when it has an attachment code, itself as a
 * hidden vehicle attachment with a VehicleAttachmentManager.
 */
using UnityEngine;

public class RegisterVehicleMesh : MonoBehaviour
{
    public EVehicleAttachment AttachmentCode;
    public Renderer[] PaintableMaterials;
    public bool IsDefault;
    public int SlotMapping = -1;

    private void Start()
    {

    }

    public void Register(VehicleAttachmentManager inputs)
    {
        for (int i = 0; i < PaintableMaterials.Length; i++)
        {
            // Each renderer gets the material the manager returns for its shared material, even
            // when AttachmentCode is None.
            PaintableMaterials[i].material = inputs.RegisterPaintableMaterial(PaintableMaterials[i].sharedMaterial);
        }

        // With None the component stays enabled and is neither registered as an attachment nor
        // hidden.
        if (AttachmentCode != EVehicleAttachment.None)
        {
            inputs.RegisterMeshAttachment(this, AttachmentCode, SlotMapping, IsDefault);
            inputs.SetAttachmentVisible(AttachmentCode, false, SlotMapping);
            enabled = false;
        }
    }
}
