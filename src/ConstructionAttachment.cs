using UnityEngine;

/// <summary>
/// A placeable piece. LocalAttachmentPoints are the anchors it is placed by (indexed by the local
/// attachment index); AttachmentPoints are the points it offers to other pieces, including its
/// removal point. Both are in the piece's local space.
/// </summary>
public class ConstructionAttachment : MonoBehaviour
{
    public AttachmentPoint[] AttachmentPoints = new AttachmentPoint[0];
    public AttachmentPoint[] LocalAttachmentPoints = new AttachmentPoint[0];
}
