/*
 * Plain data record for one placed construction attachment: its prefab, attachment and world
 * transforms, health, mesh pieces, attachment points, resource port cells and command row.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttachmentData {
    public ConstructionAttachment Prefab;
    public Vector3 AttachmentPosition;
    public Quaternion AttachmentRotation;
    public Vector3 Position;
    public Quaternion Rotation;
    public float Health;
    public List<KeyValuePair<Material, OriginalMeshData>> MeshAttachments;
    public AttachmentPoint[] AttachmentPoints;
    public List<long> ResourcePortLocations;
    public int LocalAttachmentIndex;
    public StructureCommandBufferRow CommandRow;
}
