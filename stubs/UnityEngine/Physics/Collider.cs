// Stand-in for Unity's engine (UnityEngine): colliders, each with its world shape (box, or capsule with
// a sphere as the short case) computed from the transform's position, rotation and lossy scale.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Every collider made; the destroyed ones are dropped in the physics step.
        internal static readonly List<Collider> All = new List<Collider>();

        public bool enabled = true;
        public bool isTrigger;

        public Collider()
        {
            All.Add(this);
        }

        public Bounds bounds => GetShape(out Shape shape) ? shape.Bounds : new Bounds(transform.position, Vector3.zero);

        // The Rigidbody on the collider's object or its nearest parent with one.
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();

        internal bool Live => !IsDestroyed && !(gameObject is null) && enabled && gameObject.activeInHierarchy;

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Sweep(ray.origin, ray.origin, 0f, ray.direction.normalized, maxDistance, out hitInfo) == Contact.Hit;
        }

        internal virtual bool GetShape(out Shape shape)
        {
            shape = default(Shape);
            return false;
        }

        // A capsule from centre along the local axis, scaled as Unity scales it.
        internal bool Capsule(Vector3 center, int axis, float radius, float height, out Shape shape)
        {
            Vector3 scale = transform.lossyScale;
            float along = Mathf.Abs(scale[axis]);
            float across = Mathf.Max(Mathf.Abs(scale[(axis + 1) % 3]), Mathf.Abs(scale[(axis + 2) % 3]));
            var local = Vector3.zero;
            local[axis] = 1f;
            Vector3 middle = transform.TransformPoint(center);
            Vector3 half = transform.rotation * local * Mathf.Max(0f, height * along / 2f - radius * across);
            shape = new Shape { A = middle + half, B = middle - half, Radius = radius * across };
            return true;
        }

        internal bool Box(Vector3 center, Vector3 size, out Shape shape)
        {
            Vector3 scaled = Vector3.Scale(size, transform.lossyScale) / 2f;
            shape = new Shape
            {
                IsBox = true,
                Center = transform.TransformPoint(center),
                Rotation = transform.rotation,
                Half = new Vector3(Mathf.Abs(scaled.x), Mathf.Abs(scaled.y), Mathf.Abs(scaled.z))
            };
            return true;
        }

        internal enum Contact
        {
            Miss,
            Hit,
            Overlap
        }

        // Sweeps the capsule a-b of radius along dir (unit length) up to maxDistance. A start inside
        // the collider is an Overlap, given with the depth as the distance and the normal the short way
        // out; a start touching it is a Hit at distance 0 when moving into it.
        internal Contact Sweep(Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            if (!GetShape(out Shape shape))
            {
                return Contact.Miss;
            }
            Func<float, float> gap = t => shape.SegmentDistance(a + dir * t, b + dir * t, out Vector3 _) - radius;
            if (gap(0f) < -Shape.Touch)
            {
                shape.SegmentDistance(a, b, out Vector3 inside);
                float depth = radius - shape.Distance(inside, out Vector3 surface, out Vector3 outward);
                hit = new RaycastHit { point = surface, normal = outward, distance = depth, collider = this };
                return Contact.Overlap;
            }
            Bounds box = shape.Bounds;
            float reach = Mathf.Min(maxDistance, (a - box.center).magnitude + (b - a).magnitude + box.extents.magnitude + radius);
            float distance = 0f;
            if (gap(0f) <= Shape.Touch)
            {
                shape.SegmentDistance(a, b, out Vector3 start);
                shape.Distance(start, out Vector3 _, out Vector3 outward);
                if (Vector3.Dot(dir, outward) >= 0f)
                {
                    return Contact.Miss;
                }
            }
            else
            {
                // The gap is convex in the distance travelled: find its lowest point, then the first touch before it.
                float lowest = Shape.Minimise(gap, 0f, reach);
                if (gap(lowest) > Shape.Touch)
                {
                    return Contact.Miss;
                }
                float low = 0f;
                distance = lowest;
                for (int i = 0; i < 40; i++)
                {
                    float middle = (low + distance) / 2f;
                    if (gap(middle) > 0f)
                    {
                        low = middle;
                    }
                    else
                    {
                        distance = middle;
                    }
                }
            }
            shape.SegmentDistance(a + dir * distance, b + dir * distance, out Vector3 nearest);
            shape.Distance(nearest, out Vector3 point, out Vector3 normal);
            hit = new RaycastHit { point = point, normal = normal, distance = distance, collider = this };
            return Contact.Hit;
        }

        internal bool Overlaps(Collider other)
        {
            if (!GetShape(out Shape mine) || !other.GetShape(out Shape theirs))
            {
                return false;
            }
            if (mine.IsBox && theirs.IsBox)
            {
                return Shape.BoxesOverlap(mine, theirs);
            }
            if (mine.IsBox)
            {
                return mine.SegmentDistance(theirs.A, theirs.B, out Vector3 _) <= theirs.Radius;
            }
            return theirs.SegmentDistance(mine.A, mine.B, out Vector3 _) <= mine.Radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool GetShape(out Shape shape) => Box(center, size, out shape);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override bool GetShape(out Shape shape) => Capsule(center, 1, radius, 0f, out shape);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override bool GetShape(out Shape shape) => Capsule(center, direction, radius, height, out shape);
    }

    // Stands as the box of the mesh's bounds; the mesh is the MeshFilter's on the same object, as Unity
    // takes it when the collider is added. Without one it has no shape.
    public class MeshCollider : Collider
    {
        public bool convex;

        internal override bool GetShape(out Shape shape)
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            shape = default(Shape);
            return mesh != null && Box(mesh.bounds.center, mesh.bounds.size, out shape);
        }
    }

    // A world shape: a box (centre, rotation, half extents) or a capsule (segment A-B and radius).
    internal struct Shape
    {
        // Distances this close count as touching.
        public const float Touch = 1e-4f;

        public bool IsBox;
        public Vector3 Center;
        public Quaternion Rotation;
        public Vector3 Half;
        public Vector3 A;
        public Vector3 B;
        public float Radius;

        public Bounds Bounds
        {
            get
            {
                if (!IsBox)
                {
                    var bounds = new Bounds(A, Vector3.one * Radius * 2f);
                    bounds.Encapsulate(B + Vector3.one * Radius);
                    bounds.Encapsulate(B - Vector3.one * Radius);
                    return bounds;
                }
                Vector3 extents = Vector3.zero;
                for (int i = 0; i < 3; i++)
                {
                    var axis = Vector3.zero;
                    axis[i] = Half[i];
                    Vector3 world = Rotation * axis;
                    extents += new Vector3(Mathf.Abs(world.x), Mathf.Abs(world.y), Mathf.Abs(world.z));
                }
                return new Bounds(Center, extents * 2f);
            }
        }

        // Signed distance from p to the surface (negative inside), with the nearest surface point and its outward normal.
        public float Distance(Vector3 p, out Vector3 point, out Vector3 normal)
        {
            if (!IsBox)
            {
                Vector3 core = A + (B - A) * SegmentParameter(A, B, p);
                Vector3 away = p - core;
                float length = away.magnitude;
                normal = length > 1e-6f ? away / length : Vector3.up;
                point = core + normal * Radius;
                return length - Radius;
            }
            Vector3 local = Quaternion.Inverse(Rotation) * (p - Center);
            Vector3 clamped = Vector3.Min(Vector3.Max(local, -Half), Half);
            Vector3 n = local - clamped;
            float distance = n.magnitude;
            if (distance > 0f)
            {
                n /= distance;
            }
            else
            {
                // Inside: the nearest face.
                int axis = 0;
                for (int i = 1; i < 3; i++)
                {
                    if (Half[i] - Mathf.Abs(local[i]) < Half[axis] - Mathf.Abs(local[axis]))
                    {
                        axis = i;
                    }
                }
                distance = Mathf.Abs(local[axis]) - Half[axis];
                n[axis] = local[axis] < 0f ? -1f : 1f;
                clamped[axis] = n[axis] * Half[axis];
            }
            point = Center + Rotation * clamped;
            normal = Rotation * n;
            return distance;
        }

        public float Distance(Vector3 p) => Distance(p, out Vector3 _, out Vector3 _);

        // Distance from the segment a-b, with the segment's nearest point. Along a line the distance
        // to a convex shape is convex, so a search for its lowest point finds it.
        public float SegmentDistance(Vector3 a, Vector3 b, out Vector3 nearest)
        {
            if ((b - a).sqrMagnitude < 1e-10f)
            {
                nearest = a;
                return Distance(a);
            }
            Shape self = this;
            nearest = a + (b - a) * Minimise(s => self.Distance(a + (b - a) * s), 0f, 1f);
            return Distance(nearest);
        }

        private static float SegmentParameter(Vector3 a, Vector3 b, Vector3 p)
        {
            float length = (b - a).sqrMagnitude;
            return length < 1e-10f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, b - a) / length);
        }

        // The lowest point of a convex function on [low, high] (golden-section search).
        public static float Minimise(Func<float, float> f, float low, float high)
        {
            const float golden = 0.618034f;
            float x1 = high - golden * (high - low);
            float x2 = low + golden * (high - low);
            float f1 = f(x1);
            float f2 = f(x2);
            for (int i = 0; i < 50 && high - low > 1e-6f; i++)
            {
                if (f1 <= f2)
                {
                    high = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = high - golden * (high - low);
                    f1 = f(x1);
                }
                else
                {
                    low = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = low + golden * (high - low);
                    f2 = f(x2);
                }
            }
            return f(low) < Mathf.Min(f1, f2) ? low : f1 <= f2 ? x1 : x2;
        }

        // Separating axis test of two boxes.
        public static bool BoxesOverlap(Shape p, Shape q)
        {
            var axes = new List<Vector3>();
            Vector3[] pa = { p.Rotation * Vector3.right, p.Rotation * Vector3.up, p.Rotation * Vector3.forward };
            Vector3[] qa = { q.Rotation * Vector3.right, q.Rotation * Vector3.up, q.Rotation * Vector3.forward };
            axes.AddRange(pa);
            axes.AddRange(qa);
            foreach (Vector3 u in pa)
            {
                foreach (Vector3 v in qa)
                {
                    Vector3 cross = Vector3.Cross(u, v);
                    if (cross.sqrMagnitude > 1e-8f)
                    {
                        axes.Add(cross.normalized);
                    }
                }
            }
            foreach (Vector3 axis in axes)
            {
                float reach = 0f;
                for (int i = 0; i < 3; i++)
                {
                    reach += Mathf.Abs(Vector3.Dot(pa[i], axis)) * p.Half[i] + Mathf.Abs(Vector3.Dot(qa[i], axis)) * q.Half[i];
                }
                if (Mathf.Abs(Vector3.Dot(q.Center - p.Center, axis)) > reach)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
