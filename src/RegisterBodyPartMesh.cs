/*
 * Registers a body-part renderer with a CharacterMeshManager and swaps its material among variants
 * when enabled. Register must run before Enable, because it caches the renderer and its starting
 * material. Showing and hiding are done by restoring or storing the transform in
 * DisabledTransformStore, not by toggling the renderer.
 */
using UnityEngine;

public class RegisterBodyPartMesh : MonoBehaviour
{
    public ECharacterMeshBodyPart BodyPart;
    public Material[] MaterialVariants;
    public ECharacterMeshBodyPartItem ItemCode;
    public bool IsDefaultItem;
    private Renderer _renderer;
    private Material DefaultMaterial;
    public int MaterialIndex;
    public bool IsBaseSkin;
    
    public void Register(CharacterMeshManager inputs)
    {
        _renderer = GetComponent<Renderer>();
        inputs.RegisterBodyPartConfig(this, IsDefaultItem);
        enabled = false;
        DefaultMaterial = _renderer.sharedMaterial;
    }

    public void Enable(int materialVariant)
    {
        // Out-of-range variants fall back to the starting material and report index 0, e.g.
        // variant 3 when only two variants exist.
        if (materialVariant < MaterialVariants.Length)
        {
            _renderer.sharedMaterial = MaterialVariants[materialVariant];
            MaterialIndex = materialVariant;
        }
        else
        {
            _renderer.sharedMaterial = DefaultMaterial;
            MaterialIndex = 0;
        }

        Singleton<DisabledTransformStore>.Instance.RestoreTransform(transform);
    }

    public void Disable()
    {
        Singleton<DisabledTransformStore>.Instance.StoreTransform(transform);
    }
}
