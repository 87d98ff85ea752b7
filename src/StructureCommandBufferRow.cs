/// <summary>
/// One buffered structure command: a prefab placement or removal at a cell.
/// </summary>
public struct StructureCommandBufferRow
{
	public ConstructionAttachment Prefab;
	public long Cell;
	public sbyte RotationKey;
	public byte LocalAttachmentIndex;
	public bool IsRemoval;
}
