/*
 * Registers this object as a character mesh attachment, hides it and disables the component;
 * registration throws if AttachmentCode is None.
 */
using System;
using UnityEngine;

public class RegisterCharacterMesh : MonoBehaviour
{
    public ECharacterMeshAttachment AttachmentCode;

    private void Start()
    {

    }

    public void Register(CharacterMeshManager inputs)
    {
        if (AttachmentCode == ECharacterMeshAttachment.None)
        {
            throw new Exception("Register mesh script has no enum value");
        }

        inputs.RegisterMeshAttachment(this, AttachmentCode);
        inputs.SetAttachmentVisible(AttachmentCode, false);
        enabled = false;
    }
}
