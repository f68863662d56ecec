// Stand-in for the Unity engine's physics (UnityEngine.Physics, RaycastHit, Rigidbody, ForceMode): scene queries
// with layer masks (they hit triggers), trigger messages each frame, and rigid body spin from torque.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public struct RaycastHit
    {
        public Vector3 point;

        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Every layer but Ignore Raycast: what a query without a mask reaches.</summary>
        internal const int DefaultRaycastLayers = ~(1 << 2);
        internal const int AllLayers = -1;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>The nearest collider on the mask's layers that the ray enters (triggers too).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            float best = maxDistance;
            Collider bestCollider = null;
            foreach (Collider c in PhysicsWorld.LiveColliders(layerMask))
            {
                float distance;
                if (c.RaycastShape(origin, dir, best, out distance) && (bestCollider == null || distance < best))
                {
                    best = distance;
                    bestCollider = c;
                }
            }
            if (bestCollider == null)
            {
                return false;
            }
            hitInfo.collider = bestCollider;
            hitInfo.point = origin + dir * best;
            return true;
        }

        /// <summary>
        /// Every collider on the mask's layers that a sphere moved from origin along direction touches. One
        /// already touching at the start has distance 0 and point zero, as in the engine.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 dir = direction.normalized;
            float length = float.IsInfinity(maxDistance) ? 1e5f : maxDistance;
            Shape start = Shape.FromSegment(origin, origin, radius);
            Shape sweep = Shape.FromSegment(origin, origin + dir * length, radius);
            var hits = new List<RaycastHit>();
            foreach (Collider c in PhysicsWorld.LiveColliders(layerMask))
            {
                Shape shape;
                if (!c.TryGetShape(out shape) || !sweep.Overlaps(shape))
                {
                    continue;
                }
                var hit = new RaycastHit { collider = c };
                if (!start.Overlaps(shape))
                {
                    // First touch: the last clear distance and the first touching one, narrowed by halving.
                    float clear = 0f, touching = length;
                    for (int i = 0; i < 24; i++)
                    {
                        float mid = (clear + touching) * 0.5f;
                        Shape swept = Shape.FromSegment(origin, origin + dir * mid, radius);
                        if (swept.Overlaps(shape))
                        {
                            touching = mid;
                        }
                        else
                        {
                            clear = mid;
                        }
                    }
                    hit.point = shape.ClosestPoint(origin + dir * touching);
                }
                hits.Add(hit);
            }
            return hits.ToArray();
        }

        /// <summary>Every collider on the mask's layers touching the sphere (triggers too).</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            Shape sphere = Shape.FromSegment(position, position, radius);
            var found = new List<Collider>();
            foreach (Collider c in PhysicsWorld.LiveColliders(layerMask))
            {
                Shape shape;
                if (c.TryGetShape(out shape) && sphere.Overlaps(shape))
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float maxAngularVelocity = 7f;

        private Vector3 spin;

        [NonSerialized]
        internal Vector3 PendingSpinAcceleration;
        [NonSerialized]
        internal Vector3 PendingSpinChange;

        public Rigidbody()
        {
            PhysicsWorld.Register(this);
        }

        /// <summary>Spin in radians a second, world space.</summary>
        public Vector3 angularVelocity
        {
            get { return spin; }
            set { spin = value; }
        }

        /// <summary>
        /// Torque about the body's own axes, applied at the next physics step (the body has unit mass and
        /// inertia, so Force acts like Acceleration and Impulse like VelocityChange). Kinematic bodies ignore it.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 world = transform.rotation * torque;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
            {
                PendingSpinAcceleration += world;
            }
            else
            {
                PendingSpinChange += world;
            }
        }

        /// <summary>One physics step: forces change the spin (with the engine's default angular drag 0.05), the
        /// spin is clamped to maxAngularVelocity and turns the object.</summary>
        internal void Step(float dt)
        {
            if (isKinematic)
            {
                PendingSpinAcceleration = PendingSpinChange = Vector3.zero;
                return;
            }
            spin += PendingSpinAcceleration * dt + PendingSpinChange;
            PendingSpinAcceleration = PendingSpinChange = Vector3.zero;
            spin *= 1f / (1f + dt * 0.05f);
            if (spin.magnitude > maxAngularVelocity)
            {
                spin = spin.normalized * maxAngularVelocity;
            }
            float angle = spin.magnitude * dt;
            if (angle > 1e-7f)
            {
                Vector3 axis = spin.normalized * (float)Math.Sin(angle / 2f);
                var turn = new Quaternion(axis.x, axis.y, axis.z, (float)Math.Cos(angle / 2f));
                transform.rotation = turn * transform.rotation;
            }
        }

        public override string ToString()
        {
            return "Rigidbody" + (isKinematic ? " kinematic" : "") + (spin == Vector3.zero ? "" : " spin " + spin);
        }
    }

    /// <summary>
    /// The live colliders and rigid bodies, and the per-frame physics step: rigid body spin, then trigger
    /// messages for every pair of enabled colliders on active objects where one is a trigger, one side has a
    /// Rigidbody on itself or a parent, and the layers are not ignored (ProjectSettings.json).
    /// </summary>
    internal static class PhysicsWorld
    {
        private sealed class Contact
        {
            public Collider A, B;
            public GameObject BodyA, BodyB;
            public int Frame;
        }

        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private static bool registered;
        private static int stepCount;

        public static void Register(Collider c)
        {
            EnsureRegistered();
            colliders.Add(c);
        }

        public static void Register(Rigidbody body)
        {
            EnsureRegistered();
            bodies.Add(body);
        }

        private static void EnsureRegistered()
        {
            if (!registered)
            {
                registered = true;
                Host.Register(FramePhase.Physics, Step);
            }
        }

        /// <summary>Live colliders on the mask's layers; destroyed ones are dropped from the registry.</summary>
        public static List<Collider> LiveColliders(int layerMask)
        {
            colliders.RemoveAll(c => c.destroyed);
            var live = new List<Collider>();
            foreach (Collider c in colliders)
            {
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0)
                {
                    live.Add(c);
                }
            }
            return live;
        }

        private static void Step()
        {
            stepCount++;
            bodies.RemoveAll(b => b.destroyed);
            foreach (Rigidbody body in bodies.ToArray())
            {
                if (body.gameObject.InScene && body.gameObject.activeInHierarchy)
                {
                    body.Step(Time.deltaTime);
                }
            }

            List<Collider> live = LiveColliders(AllLayers);
            int count = live.Count;
            var shapes = new Shape[count];
            var hasShape = new bool[count];
            var owners = new Rigidbody[count];
            for (int i = 0; i < count; i++)
            {
                hasShape[i] = live[i].TryGetShape(out shapes[i]);
                owners[i] = live[i].AttachedBody;
            }

            var entered = new List<Contact>();
            var stayed = new List<Contact>();
            for (int i = 0; i < count; i++)
            {
                if (owners[i] == null || !hasShape[i])
                {
                    continue;
                }
                for (int j = 0; j < count; j++)
                {
                    // A pair where both sides have bodies is seen twice; take it once.
                    if (i == j || !hasShape[j] || (owners[j] != null && j < i) || ReferenceEquals(owners[i], owners[j]))
                    {
                        continue;
                    }
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger)
                    {
                        continue;
                    }
                    if (ProjectSettings.IgnoresCollision(a.gameObject.layer, b.gameObject.layer) || !shapes[i].Overlaps(shapes[j]))
                    {
                        continue;
                    }
                    Collider first = a.Id < b.Id ? a : b, second = a.Id < b.Id ? b : a;
                    long key = ((long)first.Id << 32) | (uint)second.Id;
                    Contact contact;
                    if (contacts.TryGetValue(key, out contact))
                    {
                        stayed.Add(contact);
                    }
                    else
                    {
                        contact = new Contact { A = first, B = second };
                        contacts[key] = contact;
                        entered.Add(contact);
                    }
                    Rigidbody bodyFirst = first == a ? owners[i] : owners[j];
                    Rigidbody bodySecond = first == a ? owners[j] : owners[i];
                    contact.BodyA = bodyFirst == null ? null : bodyFirst.gameObject;
                    contact.BodyB = bodySecond == null ? null : bodySecond.gameObject;
                    contact.Frame = stepCount;
                }
            }

            var exited = new List<Contact>();
            foreach (KeyValuePair<long, Contact> pair in contacts)
            {
                if (pair.Value.Frame != stepCount)
                {
                    exited.Add(pair.Value);
                }
            }
            foreach (Contact contact in exited)
            {
                contacts.Remove(((long)contact.A.Id << 32) | (uint)contact.B.Id);
            }

            foreach (Contact contact in entered)
            {
                Notify(contact, "OnTriggerEnter");
            }
            foreach (Contact contact in stayed)
            {
                Notify(contact, "OnTriggerStay");
            }
            foreach (Contact contact in exited)
            {
                Notify(contact, "OnTriggerExit");
            }
        }

        private static void Notify(Contact contact, string message)
        {
            Notify(contact.A, contact.BodyA, contact.B, message);
            Notify(contact.B, contact.BodyB, contact.A, message);
        }

        /// <summary>Sends to the collider's object and, if different, its Rigidbody's object; skips gone or inactive ones.</summary>
        private static void Notify(Collider self, GameObject body, Collider other, string message)
        {
            GameObject own = self.gameObject;
            if (own != null && own.activeInHierarchy)
            {
                Host.SendMessage(own, message, other);
            }
            if (body != null && !ReferenceEquals(body, own) && body.activeInHierarchy)
            {
                Host.SendMessage(body, message, other);
            }
        }

        private const int AllLayers = Physics.AllLayers;
    }
}
