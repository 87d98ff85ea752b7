// Stand-in for Unity's engine (UnityEngine): CharacterController; Move shifts the transform by the motion, as nothing collides.
namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        public bool detectCollisions = true;

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled)
            {
                return CollisionFlags.None;
            }
            transform.position += motion;
            return CollisionFlags.None;
        }
    }

    public class ControllerColliderHit
    {
        public Vector3 normal;
    }
}
