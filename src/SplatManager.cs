/*
 * Maps a world XZ point to one alphamap cell, reads the weights of that cell's first four layers
 * and lets the terrain's preset pick the material.
 */
using UnityEngine;

/// <summary>
/// Surface material of a terrain point, from its strongest splat layer and the terrain's
/// TerrainPreset (Dirt without one).
/// </summary>
public class SplatManager
{
    public static readonly SplatManager Instance = new SplatManager();

    public EMaterialType SplatTypeOnTerrainAt(Vector2 xz, Terrain terrain)
    {
        var preset = terrain.GetComponent<TerrainPreset>();
        var data = terrain.terrainData;
        if (preset == null || data == null)
        {
            return EMaterialType.Dirt;
        }
        Vector3 origin = terrain.GetPosition();
        // Example: origin x 0, size 500 and width 512 put x 250 at cell 256; points off the
        // terrain clamp to the edge cell.
        int x = Mathf.Clamp((int)((xz.x - origin.x) / data.size.x * data.alphamapWidth), 0, data.alphamapWidth - 1);
        int y = Mathf.Clamp((int)((xz.y - origin.z) / data.size.z * data.alphamapHeight), 0, data.alphamapHeight - 1);
        float[,,] splat = data.GetAlphamaps(x, y, 1, 1);
        var weights = new float[4];
        for (int i = 0; i < Mathf.Min(4, data.alphamapLayers); i++)
        {
            weights[i] = splat[0, 0, i];
        }
        return preset.GetMaterialType(new Vector4(weights[0], weights[1], weights[2], weights[3]));
    }
}
