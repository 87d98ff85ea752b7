/// <summary>
/// A structure grid position in quarter-metre steps.
/// </summary>
public struct StructureCell
{
    public int x;
    public int y;
    public int z;

    public StructureCell(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}
