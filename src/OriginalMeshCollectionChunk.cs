/*
 * Groups OriginalMeshData entries with a MeshFilter, vertex count, material, chunk index and a
 * material type that defaults to Dirt.
 */
using System.Collections.Generic;
using UnityEngine;
using CombineInstance = UnityEngine.CombineInstance;

public class OriginalMeshCollectionChunk {
    public List<OriginalMeshData> MeshData;
    public MeshFilter MeshObject;
    public int VertCount;
    public Material Material;
    public int ChunkIndex;
    public EMaterialType MaterialType = EMaterialType.Dirt;
}
