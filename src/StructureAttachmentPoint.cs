/// <summary>
/// A registered attachment cell: the structure that offers it and its rotation key.
/// </summary>
public class StructureAttachmentPoint
{
    public IStructureManager Structure;
    public sbyte RotationKey;
}
