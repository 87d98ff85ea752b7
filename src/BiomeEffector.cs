/// <summary>
/// A placed source point of one biome. Cells take their biome mix from the nearest effectors,
/// weighted by inverse distance.
/// </summary>
public class BiomeEffector : RefTrackedBehavior<BiomeEffector>
{
    public EBiomePreset BiomeType;
}
