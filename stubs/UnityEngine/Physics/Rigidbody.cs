// Stand-in for Unity's engine (UnityEngine): Rigidbody; forces and setting the velocity change it and wake
// the body, and in the fixed step a non-kinematic body turns by its angular velocity, falls by its velocity
// under gravity, slides along what it meets and stops on the collider below (or where it cannot move),
// falling asleep once a step moves it no more; it wakes when that collider goes or moves.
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

        private Vector3 _velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public float maxDepenetrationVelocity = 1e10f;
        private bool _sleeping;
        // What the body met in its last step, and where that was, while it sleeps on it.
        private readonly System.Collections.Generic.List<(Collider, Vector3)> _supports = new System.Collections.Generic.List<(Collider, Vector3)>();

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

        public Vector3 velocity
        {
            get { return _velocity; }
            set { _velocity = value; _sleeping = false; }
        }

        public bool IsSleeping() => _sleeping;

        internal bool LostSupport() => _supports.Exists(s => !s.Item1.Live || s.Item1.bounds.center != s.Item2);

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
        // by its position) move by the velocity. Something below stops it by friction;
        // anything else takes the velocity into it and the rest of the motion slides along it (along the
        // crease of two), a few times at most. A body that meets something and does not move rests asleep there;
        // one that stops after moving is still awake.
        internal void Fall(float deltaTime)
        {
            _supports.Clear();
            Vector3 was = transform.position;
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
            Vector3 start = transform.position;
            Vector3 motion = velocity * deltaTime;
            var planes = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < 4; i++)
            {
                Vector3 before = transform.position;
                Vector3 moved = before - start;
                if (!Physics.Move(transform, shape.Select(s => (s.Item1 + moved, s.Item2 + moved, s.Item3)).ToArray(), motion, c => c.attachedRigidbody == this, out RaycastHit stop, true))
                {
                    // Having met something, it moved under a millimetre: it rests.
                    if (i > 0 && (transform.position - start).sqrMagnitude < 1e-6f)
                    {
                        break;
                    }
                    return;
                }
                _supports.Add((stop.collider, stop.collider.bounds.center));
                // Pushed out of what it started in, it moves on; it rests only on what it meets. What it
                // lands on holds it by a friction as strong as the landing: it rests, or slides on slower.
                bool pushed = stop.distance < 0f;
                float into = -Vector3.Dot(velocity, stop.normal);
                if (!pushed && stop.normal.y > 0.7f && into >= 0f)
                {
                    Vector3 along = velocity + stop.normal * into;
                    if (along.magnitude <= into)
                    {
                        break;
                    }
                    velocity = along - along.normalized * into;
                }
                planes.Add(stop.normal);
                velocity = Slide(velocity, planes);
                motion = Slide(pushed ? motion : motion - (transform.position - before), planes);
                // Held in a crease or a corner, it moves no more.
                if (!pushed && motion.sqrMagnitude < 1e-12f)
                {
                    break;
                }
                if (i == 3 && (transform.position - start).sqrMagnitude > 1e-6f)
                {
                    return;
                }
            }
            // It stops turning too; one that moved in the step (turning or not) stays awake for the next.
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;
            _sleeping = (transform.position - was).sqrMagnitude < 1e-6f;
        }

        // Takes away the part of v into the last surface met; if that leaves v going into an earlier
        // one, only the part along the crease of the two is kept.
        private static Vector3 Slide(Vector3 v, System.Collections.Generic.List<Vector3> planes)
        {
            Vector3 last = planes[planes.Count - 1];
            v -= last * Mathf.Min(0f, Vector3.Dot(v, last));
            foreach (Vector3 plane in planes)
            {
                if (Vector3.Dot(v, plane) < -1e-5f)
                {
                    Vector3 crease = Vector3.Cross(plane, last).normalized;
                    v = crease * Vector3.Dot(v, crease);
                }
            }
            return v;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position);
        }
    }
}
