// Stand-in for Unity's engine (UnityEngine): Mesh holding its geometry, with CombineMeshes done for real.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        /// <summary>
        /// vertices, boneWeights and bindposes are plain fields, so callers share the stored array
        /// and can change it in place. Unity's getters return a fresh copy on each read, and its
        /// setters copy the array in.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Bounds bounds;

        public int vertexCount => vertices.Length;
        public int subMeshCount { get; private set; } = 1;

        public void RecalculateBounds()
        {
            var b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (var v in vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        // Appends every instance's vertices (moved by its matrix when useMatrices) and bone weights,
        // as one submesh or one submesh per instance.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>();
            var weights = new List<BoneWeight>();
            int count = 0;
            foreach (var ci in combine)
            {
                if (ci.mesh == null)
                {
                    continue;
                }
                foreach (var v in ci.mesh.vertices)
                {
                    verts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                }
                weights.AddRange(ci.mesh.boneWeights);
                count++;
            }
            vertices = verts.ToArray();
            boneWeights = weights.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : Mathf.Max(1, count);
            RecalculateBounds();
        }
    }
}
