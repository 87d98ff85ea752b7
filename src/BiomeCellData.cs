/// <summary>
/// The biome mix of one cell: parallel arrays of EBiomePreset values (0 = none) and weights
/// (255 = 1.0), filled in ascending weight.
/// </summary>
public class BiomeCellData
{
    private const int SlotCount = 4;

    public readonly byte[] Biome = new byte[SlotCount];
    public readonly byte[] Weights = new byte[SlotCount];

    public bool IsEmpty
    {
        get
        {
            for (int i = 0; i < SlotCount; i++)
            {
                if (Biome[i] != 0 && Weights[i] != 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public void CopyFrom(BiomeCellData other)
    {
        System.Array.Copy(other.Biome, Biome, SlotCount);
        System.Array.Copy(other.Weights, Weights, SlotCount);
    }
}
