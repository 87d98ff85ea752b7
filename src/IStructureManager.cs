/*
 * Removes structure attachments by position or cell, each returning an ItemInstance, and attaches
 * passive prefabs.
 */
using UnityEngine;

public interface IStructureManager
{
    ItemInstance RemoveAttachmentServer(Vector3 anchorPosition);
    ItemInstance RemoveAttachmentServer(long cell);
    void AttachPassiveObject(string prefabName, Vector3 position, Quaternion rotation, int localAttachmentIndex = 0);
}
