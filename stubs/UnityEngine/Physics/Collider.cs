// Stand-in for Unity's engine (UnityEngine): colliders, which hold their settings but take part in no physics world.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // Without a physics world the collider's extent is not known; its bounds sit at the transform.
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class MeshCollider : Collider
    {
        public bool convex;
    }
}
