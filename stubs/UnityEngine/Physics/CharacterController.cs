// Stand-in for Unity's engine (UnityEngine): CharacterController, a capsule collider along Y that Move
// slides along the solid colliders of other objects, reporting which sides it touched
// and sending OnControllerColliderHit for each.
namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public bool detectCollisions = true;

        internal override bool GetShape(out Shape shape) => Capsule(center, 1, radius, height, out shape);

        public CollisionFlags Move(Vector3 motion)
        {
            CollisionFlags flags = CollisionFlags.None;
            if (!enabled)
            {
                return flags;
            }
            // The remaining motion slides along each surface met, a few times at most.
            for (int i = 0; i < 3; i++)
            {
                GetShape(out Shape shape);
                Vector3 start = transform.position;
                if (!Physics.Move(transform, new[] { (shape.A, shape.B, shape.Radius) }, motion, c => c.transform.IsChildOf(transform), out RaycastHit stop))
                {
                    break;
                }
                gameObject.SendMessage("OnControllerColliderHit", new ControllerColliderHit { normal = stop.normal }, SendMessageOptions.DontRequireReceiver);
                flags |= stop.normal.y > 0.7f ? CollisionFlags.Below : stop.normal.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
                motion -= transform.position - start;
                motion -= stop.normal * Vector3.Dot(motion, stop.normal);
            }
            return flags;
        }
    }

    public class ControllerColliderHit
    {
        public Vector3 normal;
    }
}
