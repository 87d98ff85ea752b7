/// <summary>
/// Lists three terrain presets: desert, forest and mountain.
/// </summary>
public enum TerrainPresetType
{
    Desert,
    Forest,
    Mountain
}
