// Stand-in for Unity's engine (UnityEngine): Physics queries against the live colliders of the scene
// (triggers are hit, as Unity's queriesHitTriggers default says), and the fixed step: gravity on
// awake rigidbodies and those whose support went or moved, and trigger events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // Trigger pairs (the trigger first) that touched in the last fixed step.
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, origin, 0f, direction, maxDistance, Layers(layerMask), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out RaycastHit _, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, origin, 0f, direction, maxDistance, layerMask, false);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, origin, radius, direction, maxDistance, Layers(layerMask), out hitInfo);
        }

        // Colliders the sphere overlaps at the start are hit at distance 0, with a zero point and the normal against the sweep.
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, origin, radius, direction, maxDistance, layerMask, true);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(point1, point2, radius, direction, maxDistance, Layers(layerMask), out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            return Live(Layers(layerMask)).Where(c => c.GetShape(out Shape shape) && shape.Distance(position) <= radius).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return OverlapSphere(position, radius, layerMask).Length > 0;
        }

        private static Func<Collider, bool> Layers(int layerMask) => c => (layerMask & (1 << c.gameObject.layer)) != 0;

        private static IEnumerable<Collider> Live(Func<Collider, bool> match) => Collider.All.Where(c => c.Live && match(c));

        // The nearest collider (by match) that the capsule a-b of radius meets along direction; colliders it starts inside are passed over.
        internal static bool Cast(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, Func<Collider, bool> match, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider collider in Live(match).ToArray())
            {
                if (collider.Sweep(a, b, radius, direction.normalized, maxDistance, out RaycastHit hit) == Collider.Contact.Hit && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static RaycastHit[] CastAll(Vector3 a, Vector3 b, float radius, Vector3 direction, float maxDistance, int layerMask, bool overlaps)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Live(Layers(layerMask)).ToArray())
            {
                Collider.Contact contact = collider.Sweep(a, b, radius, direction.normalized, maxDistance, out RaycastHit hit);
                if (contact == Collider.Contact.Hit)
                {
                    hits.Add(hit);
                }
                else if (contact == Collider.Contact.Overlap && overlaps)
                {
                    hits.Add(new RaycastHit { normal = -direction.normalized, collider = collider });
                }
            }
            return hits.ToArray();
        }

        // Run by the frame loop after FixedUpdate, as Unity's physics step runs.
        internal static void Simulate(float deltaTime)
        {
            Collider.All.RemoveAll(c => c.IsDestroyed);
            Rigidbody.All.RemoveAll(r => r.IsDestroyed);
            foreach (Rigidbody body in Rigidbody.All.ToArray())
            {
                if (!body.isKinematic && (!body.IsSleeping() || body.LostSupport()) && body.gameObject.activeInHierarchy)
                {
                    body.Fall(deltaTime);
                }
            }
            SendTriggerEvents();
        }

        // A trigger and another collider touch; Unity reports it when one of them moves as a
        // Rigidbody or is a CharacterController. Both objects get the message.
        private static void SendTriggerEvents()
        {
            Collider[] live = Live(c => true).ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
            {
                Collider trigger = live[i];
                if (!trigger.isTrigger)
                {
                    continue;
                }
                Rigidbody body = trigger.attachedRigidbody;
                Bounds bounds = trigger.bounds;
                for (int j = 0; j < live.Length; j++)
                {
                    Collider other = live[j];
                    if (i == j || (other.isTrigger && j < i) || trigger.gameObject == other.gameObject || !Intersects(bounds, other.bounds))
                    {
                        continue;
                    }
                    Rigidbody otherBody = other.attachedRigidbody;
                    bool moving = body != null || otherBody != null || trigger is CharacterController || other is CharacterController;
                    if (moving && (body == null || body != otherBody) && trigger.Overlaps(other))
                    {
                        touching.Add((trigger, other));
                    }
                }
            }
            foreach ((Collider trigger, Collider other) in touching)
            {
                Notify(trigger, other, _touching.Contains((trigger, other)) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach ((Collider trigger, Collider other) in _touching)
            {
                if (!touching.Contains((trigger, other)) && trigger.Live && other.Live)
                {
                    Notify(trigger, other, "OnTriggerExit");
                }
            }
            _touching = touching;
        }

        private static void Notify(Collider trigger, Collider other, string message)
        {
            foreach ((Collider self, Collider with) in new[] { (trigger, other), (other, trigger) })
            {
                EngineLoop.SendMessage(self.gameObject, message, with);
                Rigidbody body = self.attachedRigidbody;
                if (body != null && body.gameObject != self.gameObject)
                {
                    EngineLoop.SendMessage(body.gameObject, message, with);
                }
            }
        }

        private static bool Intersects(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
        }

        // Moves the shape (the capsules a-b of radius) by motion until a solid collider that is not
        // its own stops it (less a thin skin); gives the stop, if any. With pushOut, a shape that starts a
        // little inside such colliders is instead pushed out the short way of each (past the skin; half of
        // it out of another body, which wakes), and the stop is the deepest, facing the way it was pushed,
        // at minus the distance pushed.
        internal static bool Move(Transform mover, (Vector3 a, Vector3 b, float radius)[] shape, Vector3 motion, Func<Collider, bool> own, out RaycastHit stop, bool pushOut = false)
        {
            stop = default(RaycastHit);
            float length = motion.magnitude;
            if (length < 1e-7f)
            {
                return false;
            }
            Vector3 direction = motion / length;
            bool found = false;
            RaycastHit deepest = default(RaycastHit);
            Vector3 push = Vector3.zero;
            // Broad phase: only colliders whose bounds meet those of the shape's path (widened by its
            // radius and the skin) can be met.
            var path = new Bounds(shape[0].a, Vector3.zero);
            foreach ((Vector3 a, Vector3 b, float radius) in shape)
            {
                foreach (Vector3 end in new[] { a, b, a + motion, b + motion })
                {
                    path.Encapsulate(end + Vector3.one * (radius + 0.001f));
                    path.Encapsulate(end - Vector3.one * (radius + 0.001f));
                }
            }
            Collider[] solids = Live(c => !c.isTrigger && !own(c) && Intersects(path, c.bounds)).ToArray();
            foreach ((Vector3 a, Vector3 b, float radius) in shape)
            {
                foreach (Collider collider in solids)
                {
                    Collider.Contact contact = collider.Sweep(a, b, radius, direction, length, out RaycastHit hit);
                    // Only a shape less than half its radius in and moving further in is pushed out (one
                    // thrown from inside its thrower flies out); another body takes half the way out, and
                    // is woken to take it.
                    Rigidbody other = collider.attachedRigidbody;
                    bool shared = other != null && !other.isKinematic;
                    if (contact == Collider.Contact.Overlap && pushOut && hit.distance < radius * 0.5f && Vector3.Dot(direction, hit.normal) < 0f)
                    {
                        push += hit.normal * hit.distance * (shared ? 0.5f : 1f);
                        other?.WakeUp();
                        deepest = hit.distance > deepest.distance ? hit : deepest;
                    }
                    else if (contact == Collider.Contact.Hit && (!found || hit.distance < stop.distance))
                    {
                        stop = hit;
                        found = true;
                    }
                }
            }
            // Pushes that cancel out (a body squeezed between two) leave it to move through them.
            if (push.sqrMagnitude > 1e-8f)
            {
                mover.position += push + push.normalized * 0.001f;
                stop = deepest;
                stop.normal = push.normalized;
                stop.distance = -push.magnitude;
                return true;
            }
            mover.position += direction * (found ? Mathf.Max(0f, stop.distance - 0.001f) : length);
            return found;
        }
    }
}
