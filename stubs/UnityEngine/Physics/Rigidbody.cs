// Stand-in for Unity's engine (UnityEngine): Rigidbody; forces change the velocity, and in the fixed step
// a non-kinematic body turns by its angular velocity, falls by its velocity under gravity and rests on the
// collider below.
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        // Every body made; the destroyed ones are dropped in the physics step.
        internal static readonly System.Collections.Generic.List<Rigidbody> All = new System.Collections.Generic.List<Rigidbody>();

        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public float maxDepenetrationVelocity = 1e10f;
        private bool _sleeping;

        public Rigidbody()
        {
            All.Add(this);
        }

        // The body's pose is the transform's.
        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public bool IsSleeping() => _sleeping;

        public void Sleep() => _sleeping = true;

        public void WakeUp() => _sleeping = false;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            _sleeping = false;
            switch (mode)
            {
                case ForceMode.Impulse:
                    velocity += force / mass;
                    break;
                case ForceMode.VelocityChange:
                    velocity += force;
                    break;
                case ForceMode.Acceleration:
                    velocity += force * Time.fixedDeltaTime;
                    break;
                default:
                    velocity += force * Time.fixedDeltaTime / mass;
                    break;
            }
        }

        // Only the linear part: with no collider shape there is no inertia to turn the body.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
        }

        // Pushes away from the explosion (lowered by upwardsModifier), fading to nothing at radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            var away = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(away.normalized * explosionForce * falloff, mode);
        }

        // One fixed step: the body's solid colliders (a box by its corners; a body without colliders
        // by its position) move by the velocity. Something below stops it and it rests asleep;
        // anything else takes the velocity into it.
        internal void Fall(float deltaTime)
        {
            Collider[] solids = GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger && c.attachedRigidbody == this).ToArray();
            // It turns about its colliders' middle, as the engine turns a body about its centre of mass,
            // so a lone sphere turns in place.
            Vector3 middle = Vector3.zero;
            int parts = 0;
            foreach (Collider collider in solids)
            {
                if (collider.GetShape(out Shape part))
                {
                    middle += part.Bounds.center;
                    parts++;
                }
            }
            middle = parts == 0 ? transform.position : middle / parts;
            Quaternion turn = Quaternion.AngleAxis(angularVelocity.magnitude * Mathf.Rad2Deg * deltaTime, angularVelocity);
            transform.position = middle + turn * (transform.position - middle);
            transform.rotation = turn * transform.rotation;
            velocity += Physics.gravity * deltaTime;
            var shape = new System.Collections.Generic.List<(Vector3, Vector3, float)>();
            foreach (Collider collider in solids)
            {
                if (!collider.GetShape(out Shape part))
                {
                    continue;
                }
                if (!part.IsBox)
                {
                    shape.Add((part.A, part.B, part.Radius));
                    continue;
                }
                for (int corner = 0; corner < 8; corner++)
                {
                    var local = new Vector3(corner % 2 == 0 ? -1f : 1f, corner / 2 % 2 == 0 ? -1f : 1f, corner / 4 == 0 ? -1f : 1f);
                    Vector3 point = part.Center + part.Rotation * Vector3.Scale(local, part.Half);
                    shape.Add((point, point, 0f));
                }
            }
            if (shape.Count == 0)
            {
                shape.Add((transform.position, transform.position, 0f));
            }
            if (!Physics.Move(transform, shape.ToArray(), velocity * deltaTime, c => c.attachedRigidbody == this, out RaycastHit stop))
            {
                return;
            }
            if (stop.normal.y > 0.7f)
            {
                velocity = Vector3.zero;
                _sleeping = true;
            }
            else
            {
                velocity -= stop.normal * Mathf.Min(0f, Vector3.Dot(velocity, stop.normal));
            }
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position);
        }
    }
}
