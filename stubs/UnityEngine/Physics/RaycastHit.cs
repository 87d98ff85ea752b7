// Stand-in for Unity's engine (UnityEngine): RaycastHit, the result of a physics query.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider == null ? null : collider.transform;

        public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    }
}
