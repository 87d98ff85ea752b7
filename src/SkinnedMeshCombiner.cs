/*
 * Merges several skinned mesh renderers into one skinned renderer per material under a target
 * object and hides the originals. CombineMeshes builds one bone list shared by all materials,
 * lists each bone once, and rewrites every vertex's bone indices into that list. CombineMeshes2
 * groups by material and lets Combine2 append each renderer's bones as they are, offsetting
 * indices by the bones already added. In both, bind poses come from the bones' current pose
 * relative to the new object, so the merged mesh keeps the pose the parts had when combined. The
 * collections are created in Start, so CombineMeshes needs Start to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SkinnedMeshCombiner : Singleton<SkinnedMeshCombiner>
{
/// <summary>
/// Per-material accumulator holding the meshes to merge with their transforms, plus bone weights in
/// the same vertex order.
/// </summary>
class MatGroupData
{
    public readonly List<CombineInstance> PreMergedMesh;
    public List<BoneWeight> BoneWeights;
    public Material Material;

    public MatGroupData()
    {
        PreMergedMesh = new List<CombineInstance>();
        BoneWeights = new List<BoneWeight>();
    }
}

    /// <summary>
    /// Maps each bone to its index in _bones for the current CombineMeshes call. GetBones rebuilds
    /// it on every call.
    /// </summary>
    private Dictionary<Transform, int> _boneDirectory;
    /// <summary>
    /// Groups persist between calls. Only their lists are cleared at the start of each call.
    /// </summary>
    private Dictionary<Material, MatGroupData> _matGroups;
    private List<Transform> _bones;
    private List<Matrix4x4> _bindposes;
    // Use this for initialization
    void Start()
    {
        _boneDirectory = new Dictionary<Transform, int>();
        _bones = new List<Transform>();
        _matGroups = new Dictionary<Material, MatGroupData>();
        _bindposes = new List<Matrix4x4>();
    }

    public void CombineMeshes(SkinnedMeshRenderer[] renderers, GameObject targetObject)
    {
        foreach (KeyValuePair<Material, MatGroupData> matGroup in _matGroups)
        {
            matGroup.Value.BoneWeights.Clear();
            matGroup.Value.PreMergedMesh.Clear();
        }

        _bones.Clear();
        _boneDirectory.Clear();
        // Must run before the weight loop, which looks up every referenced bone in _boneDirectory.
        GetBones(renderers, _bones);

        foreach (var smRenderer in renderers)
        {
            MatGroupData matGroupData;
            if (!_matGroups.TryGetValue(smRenderer.sharedMaterial, out matGroupData))
            {
                matGroupData = new MatGroupData();
                matGroupData.Material = smRenderer.sharedMaterial;
                _matGroups[smRenderer.sharedMaterial] = matGroupData;
            }

            var msbw = smRenderer.sharedMesh.boneWeights;
            for (int i = 0; i < msbw.Length; i++)
            {
                var bw = msbw[i];
                // Remaps from the renderer's own bone array to the shared list. Example: renderer
                // A has bones [hip, spine] and B has [spine, head], so the shared list is hip 0,
                // spine 1, head 2. A vertex of B with boneIndex0 1 (head) gets 2.
                bw.boneIndex0 = _boneDirectory[smRenderer.bones[bw.boneIndex0]];
                bw.boneIndex1 = _boneDirectory[smRenderer.bones[bw.boneIndex1]];
                bw.boneIndex2 = _boneDirectory[smRenderer.bones[bw.boneIndex2]];
                bw.boneIndex3 = _boneDirectory[smRenderer.bones[bw.boneIndex3]];

                // Weights are appended renderer by renderer, the same order in which CombineMeshes
                // concatenates vertices. Each mesh's weight count must therefore equal its vertex
                // count.
                matGroupData.BoneWeights.Add(bw);

            }
            smRenderer.sharedMesh.boneWeights = msbw;
            // The matrix carries the part's vertices from its own space into the target object's
            // local space.
            var ci = new CombineInstance
            {
                mesh = smRenderer.sharedMesh,
                transform = targetObject.transform.worldToLocalMatrix * smRenderer.transform.localToWorldMatrix
            };
            matGroupData.PreMergedMesh.Add(ci);

            smRenderer.gameObject.SetActive(false);
        }
        _bindposes.Clear();
        for (int i = 0; i < _bones.Count; i++)
        {
            // Bind pose for each shared bone: the inverse of the bone's current world transform
            // times the target's, which records where the merged vertices sit relative to the bone
            // at this moment.
            _bindposes.Add(_bones[i].worldToLocalMatrix * targetObject.transform.localToWorldMatrix);
        }

        Transform[] bones = _bones.ToArray();
        Matrix4x4[] bindposes = _bindposes.ToArray();
        foreach (KeyValuePair<Material, MatGroupData> matGroup in _matGroups)
        {
            Mesh mesh = new Mesh();
            Debug.Log("Merging " + matGroup.Value.PreMergedMesh.Count + " skinned meshes with material " + matGroup.Value.Material.name);
            // Merges all parts of this material into one submesh and applies each CombineInstance
            // matrix.
            mesh.CombineMeshes(matGroup.Value.PreMergedMesh.ToArray(), true, true);
            mesh.boneWeights = matGroup.Value.BoneWeights.ToArray();
            mesh.bindposes = bindposes;
            var combinedObject = new GameObject("Skinned_" + matGroup.Value.Material.name);
            combinedObject.transform.SetParent(targetObject.transform, false);
            var c_renderer = combinedObject.AddComponent<SkinnedMeshRenderer>();
            c_renderer.sharedMesh = mesh;
            c_renderer.sharedMaterial = matGroup.Value.Material;
            // Every material's renderer gets the same bones array, which the shared indices and
            // bind poses refer to.
            c_renderer.bones = bones;
        }
    }
    void GetBones(SkinnedMeshRenderer[] renderers, List<Transform> bones)
    {
        // collect used bones
        int boneIndex = 0;
        // Indices are handed out in order of first appearance, walking the renderers and then
        // their bones.
        foreach (var renderer in renderers)
        {
            var rBones = renderer.bones;
            foreach (var bone in rBones)
            {
                if (!_boneDirectory.ContainsKey(bone))
                {
                    _boneDirectory[bone] = boneIndex;
                    bones.Add(bone);
                    boneIndex++;
                }
            }
        }
    }

    public void CombineMeshes2(SkinnedMeshRenderer[] renderers, GameObject targetObject)
    {
        // GroupBy keeps renderers in input order within each material.
        IEnumerable<IGrouping<Material, SkinnedMeshRenderer>> groupedRenderers = renderers.GroupBy(x => x.sharedMaterial);

        foreach (IGrouping<Material, SkinnedMeshRenderer> grouping in groupedRenderers)
        {
            var combinedObject = new GameObject("Skinned_" + grouping.Key.name);
            combinedObject.transform.SetParent(targetObject.transform, false);

            Combine2(grouping.ToArray(), combinedObject, grouping.Key);
        }
    }

    public void Combine2(SkinnedMeshRenderer[] smRenderers, GameObject combined, Material mat)
    {
        List<Transform> transforms = new List<Transform>();
        List<BoneWeight> weights = new List<BoneWeight>();
        List<CombineInstance> combineInstances = new List<CombineInstance>();

        // s counts submeshes over all renderers and sizes vertexOffset.
        int s = 0;
        foreach (SkinnedMeshRenderer smr in smRenderers)
        {
            s += smr.sharedMesh.subMeshCount;
        }
        int[] vertexOffset = new int[s];
        int boneOffset = 0;

        for (int i = 0; i < smRenderers.Length; i++)
        {

            SkinnedMeshRenderer smRenderer = smRenderers[i];
            BoneWeight[] boneweights = smRenderer.sharedMesh.boneWeights;
            foreach (var weight in boneweights)
            {
                BoneWeight w = weight;
                // There is no de-duplication here: a bone used by two renderers appears twice.
                // Example: if the first renderer has 20 bones, boneIndex 3 of the second becomes
                // 23.
                w.boneIndex0 += boneOffset;
                w.boneIndex1 += boneOffset;
                w.boneIndex2 += boneOffset;
                w.boneIndex3 += boneOffset;
                weights.Add(w);
            }

            // Advanced after the weights, so the current renderer's indices are offset only by the
            // bones of earlier renderers.
            boneOffset += smRenderer.bones.Length;

            Transform[] bones = smRenderer.bones;
            foreach (Transform bone in bones)
            {
                transforms.Add(bone);
            }
            var ci = new CombineInstance();
            ci.mesh = smRenderer.sharedMesh;

            vertexOffset[i] = ci.mesh.vertexCount;
            ci.transform = combined.transform.worldToLocalMatrix * smRenderer.transform.localToWorldMatrix;

            combineInstances.Add(ci);
            smRenderer.gameObject.SetActive(false);
        }

        List<Matrix4x4> bindposes = new List<Matrix4x4>();
        for (int i = 0; i < transforms.Count; i++)
        {
            bindposes.Add(transforms[i].worldToLocalMatrix * combined.transform.localToWorldMatrix);
        }

        var skinnedMeshRenderer = combined.AddComponent<SkinnedMeshRenderer>();
        skinnedMeshRenderer.sharedMesh = new Mesh();

        // Weights and bind poses are assigned after the vertices exist, in renderer order. Bounds
        // are then recomputed for the merged vertices.
        skinnedMeshRenderer.sharedMesh.CombineMeshes(combineInstances.ToArray(), true, true);
        skinnedMeshRenderer.sharedMaterial = mat;
        skinnedMeshRenderer.bones = transforms.ToArray();
        skinnedMeshRenderer.sharedMesh.boneWeights = weights.ToArray();
        skinnedMeshRenderer.sharedMesh.bindposes = bindposes.ToArray();
        skinnedMeshRenderer.sharedMesh.RecalculateBounds();
    }
}
