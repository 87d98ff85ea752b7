/*
 * A mesh, its transform matrix and its chunk index.
 */
using UnityEngine;

public class OriginalMeshData {
    public Mesh Mesh;
    public Matrix4x4 Transform;
    public int ChunkIndex;
}
