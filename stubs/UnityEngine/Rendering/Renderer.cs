// Stand-in for Unity's engine (UnityEngine): renderers, which draw nothing and keep the values set on them.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private MaterialPropertyBlock _propertyBlock;

        private bool _ownMaterial;

        public bool enabled = true;

        // As in Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!_ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    _ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                _ownMaterial = true;
            }
        }

        public Material[] sharedMaterials
        {
            // Returns the stored array itself, so writing into it changes this renderer. Unity's
            // getter returns a copy.
            get { return _sharedMaterials; }
            set { _sharedMaterials = value ?? new Material[0]; }
        }

        public Material sharedMaterial
        {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock = _propertyBlock ?? new MaterialPropertyBlock();
            // A null argument throws in CopyFrom here, after this renderer's block has been
            // cleared. Unity's SetPropertyBlock(null) clears the renderer's block instead.
            _propertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(_propertyBlock ?? new MaterialPropertyBlock());
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float orthographicSize = 10f;
    }
}
