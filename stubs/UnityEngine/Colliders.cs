// Stand-in for the Unity engine's colliders (UnityEngine.Collider, BoxCollider, SphereCollider, CapsuleCollider,
// MeshCollider): world-space shapes for raycasts, overlaps and triggers. Boxes and meshes overlap as world-space
// boxes, spheres and capsules by distance; rays hit boxes, spheres and capsules exactly and meshes on their triangles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private static int nextId;

        [SerializeField]
        private bool isEnabled = true;

        public bool isTrigger;

        /// <summary>Orders trigger pairs; each collider, clones included, gets its own.</summary>
        [NonSerialized]
        internal readonly int Id;

        public Collider()
        {
            Id = ++nextId;
            PhysicsWorld.Register(this);
        }

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds
        {
            // The box is returned whether or not the collider is enabled or its object active,
            // unlike Unity, which gives an empty box for a disabled collider or an inactive
            // object.
            get
            {
                Shape shape;
                return TryGetShape(out shape) ? shape.Box : new Bounds(transform.position, Vector3.zero);
            }
        }

        /// <summary>In the scene, enabled and on an active object: takes part in queries and triggers.</summary>
        internal bool Live
        {
            get { return !destroyed && isEnabled && gameObject != null && gameObject.InScene && gameObject.activeInHierarchy; }
        }

        /// <summary>The Rigidbody on this object or the nearest parent that has one.</summary>
        internal Rigidbody AttachedBody
        {
            get { return gameObject.GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>The collider's world-space shape; false when it has none (a mesh collider without a mesh).</summary>
        internal virtual bool TryGetShape(out Shape shape)
        {
            shape = Shape.FromBox(new Bounds(transform.position, Vector3.zero));
            return true;
        }

        /// <summary>The nearest point where the ray enters the collider, as a distance along the unit direction.</summary>
        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            Shape shape;
            distance = 0f;
            return TryGetShape(out shape) && shape.Raycast(origin, direction, maxDistance, out distance);
        }

        /// <summary>Ray against the box center ± size / 2 in the object's local space (rotation and scale follow).</summary>
        internal bool RaycastLocalBox(Vector3 center, Vector3 size, Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            // Local origin and the local image of the unit direction: the ray parameter stays the world distance.
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float enter, exit;
            distance = 0f;
            if (!Shape.RayBox(o, d, lo, hi, out enter, out exit) || enter < 0f || enter > maxDistance)
            {
                return false;
            }
            distance = enter;
            return true;
        }

        internal Bounds LocalBoxToWorld(Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(transform.TransformPoint(center - e), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(transform.TransformPoint(center + corner));
            }
            return b;
        }

        /// <summary>
        /// The text is the type name, the trigger and disabled flags and the box centre, unlike
        /// Unity's Object.ToString, which gives the object's name followed by the type name in
        /// brackets.
        /// </summary>
        public override string ToString()
        {
            Shape shape;
            string where = TryGetShape(out shape) ? " " + shape.Box.center.ToString() : "";
            return GetType().Name + (isTrigger ? " trigger" : "") + (isEnabled ? "" : " disabled") + where;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool TryGetShape(out Shape shape)
        {
            // For overlaps a rotated box counts as the world-space box around its eight corners,
            // so it reaches further than in Unity, which tests the oriented box. Raycasts still
            // use the oriented box through RaycastLocalBox.
            shape = Shape.FromBox(LocalBoxToWorld(center, size));
            return true;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            return RaycastLocalBox(center, size, origin, direction, maxDistance, out distance);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool TryGetShape(out Shape shape)
        {
            Vector3 s = transform.lossyScale;
            float scale = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            Vector3 c = transform.TransformPoint(center);
            shape = Shape.FromSegment(c, c, radius * scale);
            return true;
        }
    }

    /// <summary>A capsule along the object's local Y axis.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        internal override bool TryGetShape(out Shape shape)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            // The axis is always the object's local Y, whereas Unity's CapsuleCollider has a
            // direction setting that picks X, Y or Z. The radius scale and the clamp to a sphere
            // when the height is under two radii match Unity.
            Vector3 axis = transform.up * half;
            shape = Shape.FromSegment(c - axis, c + axis, r);
            return true;
        }
    }

    /// <summary>Rays hit the mesh's triangles (both faces); overlaps use the mesh's bounds as a world-space box.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        [NonSerialized]
        private MeshLookup lookup;

        internal override bool TryGetShape(out Shape shape)
        {
            if (sharedMesh == null)
            {
                shape = default(Shape);
                return false;
            }
            Bounds b = sharedMesh.bounds;
            shape = Shape.FromBox(LocalBoxToWorld(b.center, b.size));
            return true;
        }

        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            if (sharedMesh == null)
            {
                return false;
            }
            if (lookup == null || lookup.Mesh != sharedMesh || lookup.Version != sharedMesh.Version)
            {
                lookup = new MeshLookup(sharedMesh);
            }
            Vector3 o = transform.InverseTransformPoint(origin);
            Vector3 d = transform.InverseTransformPoint(origin + direction) - o;
            return lookup.Raycast(o, d, maxDistance, out distance);
        }
    }

    /// <summary>
    /// A mesh's triangles bucketed on a grid over its local X and Z, so a ray tests only the triangles of the
    /// cells it crosses, nearest first.
    /// </summary>
    internal sealed class MeshLookup
    {
        public readonly Mesh Mesh;
        public readonly int Version;

        private readonly Vector3[] vertices;
        private readonly int[] triangles;
        private readonly Vector3 min, max;
        private readonly int countX, countZ;
        private readonly float cellX, cellZ;
        private readonly int[] cellStart;
        private readonly int[] cellItems;

        public MeshLookup(Mesh mesh)
        {
            Mesh = mesh;
            Version = mesh.Version;
            vertices = mesh.VertexData;
            triangles = mesh.TriangleData;
            int triangleCount = triangles.Length / 3;

            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (int index in triangles)
            {
                Vector3 v = vertices[index];
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            if (triangleCount == 0)
            {
                min = max = Vector3.zero;
            }

            // About two triangles a cell.
            float spanX = Math.Max(max.x - min.x, 1e-3f), spanZ = Math.Max(max.z - min.z, 1e-3f);
            float cellSize = (float)Math.Sqrt(spanX * spanZ / Math.Max(1, triangleCount / 2));
            countX = Math.Max(1, Math.Min(1024, (int)Math.Ceiling(spanX / cellSize)));
            countZ = Math.Max(1, Math.Min(1024, (int)Math.Ceiling(spanZ / cellSize)));
            cellX = spanX / countX;
            cellZ = spanZ / countZ;

            var counts = new int[countX * countZ + 1];
            ForEachCell(triangleCount, (cell, tri) => counts[cell]++);
            cellStart = new int[countX * countZ + 1];
            for (int i = 0; i < countX * countZ; i++)
            {
                cellStart[i + 1] = cellStart[i] + counts[i];
            }
            cellItems = new int[cellStart[countX * countZ]];
            var fill = (int[])cellStart.Clone();
            ForEachCell(triangleCount, (cell, tri) => cellItems[fill[cell]++] = tri);
        }

        private void ForEachCell(int triangleCount, Action<int, int> visit)
        {
            for (int t = 0; t < triangleCount; t++)
            {
                Vector3 a = vertices[triangles[t * 3]], b = vertices[triangles[t * 3 + 1]], c = vertices[triangles[t * 3 + 2]];
                int x0 = CellX(Math.Min(a.x, Math.Min(b.x, c.x))), x1 = CellX(Math.Max(a.x, Math.Max(b.x, c.x)));
                int z0 = CellZ(Math.Min(a.z, Math.Min(b.z, c.z))), z1 = CellZ(Math.Max(a.z, Math.Max(b.z, c.z)));
                for (int x = x0; x <= x1; x++)
                {
                    for (int z = z0; z <= z1; z++)
                    {
                        visit(z * countX + x, t);
                    }
                }
            }
        }

        private int CellX(float x)
        {
            return Math.Max(0, Math.Min(countX - 1, (int)Math.Floor((x - min.x) / cellX)));
        }

        private int CellZ(float z)
        {
            return Math.Max(0, Math.Min(countZ - 1, (int)Math.Floor((z - min.z) / cellZ)));
        }

        /// <summary>Local-space ray (direction not normalised; the parameter is the world distance).</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxDistance, out float distance)
        {
            distance = 0f;
            float enter, exit;
            var pad = new Vector3(1e-3f, 1e-3f, 1e-3f);
            if (triangles.Length == 0 || !Shape.RayBox(o, d, min - pad, max + pad, out enter, out exit))
            {
                return false;
            }
            enter = Math.Max(enter, 0f);
            exit = Math.Min(exit, maxDistance);
            if (enter > exit)
            {
                return false;
            }

            Vector3 p = o + d * enter;
            int x = CellX(p.x), z = CellZ(p.z);
            int stepX = d.x > 0 ? 1 : d.x < 0 ? -1 : 0;
            int stepZ = d.z > 0 ? 1 : d.z < 0 ? -1 : 0;
            float nextX = stepX == 0 ? float.PositiveInfinity : (min.x + (x + (stepX > 0 ? 1 : 0)) * cellX - o.x) / d.x;
            float nextZ = stepZ == 0 ? float.PositiveInfinity : (min.z + (z + (stepZ > 0 ? 1 : 0)) * cellZ - o.z) / d.z;
            float deltaX = stepX == 0 ? float.PositiveInfinity : cellX / Math.Abs(d.x);
            float deltaZ = stepZ == 0 ? float.PositiveInfinity : cellZ / Math.Abs(d.z);

            float best = float.PositiveInfinity;
            while (true)
            {
                int cell = z * countX + x;
                for (int i = cellStart[cell]; i < cellStart[cell + 1]; i++)
                {
                    int t = cellItems[i] * 3;
                    float hit;
                    if (RayTriangle(o, d, vertices[triangles[t]], vertices[triangles[t + 1]], vertices[triangles[t + 2]], out hit)
                        && hit >= 0f && hit <= maxDistance && hit < best)
                    {
                        best = hit;
                    }
                }
                float cellExit = Math.Min(nextX, nextZ);
                if (best <= cellExit + 1e-4f || cellExit > exit)
                {
                    break;
                }
                if (nextX < nextZ)
                {
                    x += stepX;
                    nextX += deltaX;
                }
                else
                {
                    z += stepZ;
                    nextZ += deltaZ;
                }
                if (x < 0 || x >= countX || z < 0 || z >= countZ)
                {
                    break;
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                return false;
            }
            distance = best;
            return true;
        }

        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            // Both signs of det are accepted, so a ray hits a triangle from either side, unlike
            // Unity, which skips back faces of mesh colliders while Physics.queriesHitBackfaces is
            // off, as it is by default.
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < -1e-5f || u > 1f + 1e-5f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < -1e-5f || u + v > 1f + 1e-5f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            return true;
        }
    }

    /// <summary>
    /// A collider's world-space shape: a box (boxes and meshes), or the points within a radius of a segment
    /// (a sphere is a segment of length zero, a capsule a segment along its axis).
    /// </summary>
    internal struct Shape
    {
        public bool IsBox;
        public Bounds Box;
        public Vector3 A, B;
        public float Radius;

        public static Shape FromBox(Bounds box)
        {
            return new Shape { IsBox = true, Box = box };
        }

        public static Shape FromSegment(Vector3 a, Vector3 b, float radius)
        {
            var box = new Bounds(a, Vector3.zero);
            box.Encapsulate(b);
            box.extents += new Vector3(radius, radius, radius);
            return new Shape { IsBox = false, A = a, B = b, Radius = radius, Box = box };
        }

        public bool Overlaps(Shape other)
        {
            if (!Box.Intersects(other.Box))
            {
                return false;
            }
            if (IsBox && other.IsBox)
            {
                return true;
            }
            if (IsBox || other.IsBox)
            {
                Shape box = IsBox ? this : other, round = IsBox ? other : this;
                return SegmentBoxDistanceSq(round.A, round.B, box.Box) <= round.Radius * round.Radius;
            }
            float r = Radius + other.Radius;
            return SegmentSegmentDistanceSq(A, B, other.A, other.B) <= r * r;
        }

        /// <summary>The point of the shape nearest to p (p itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (IsBox)
            {
                return Box.ClosestPoint(p);
            }
            Vector3 q = ClosestOnSegment(A, B, p);
            Vector3 away = p - q;
            return away.magnitude <= Radius ? p : q + away.normalized * Radius;
        }

        /// <summary>The nearest entry of the ray (unit direction); a ray starting inside does not hit.</summary>
        public bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance)
        {
            distance = 0f;
            float best = float.PositiveInfinity;
            if (IsBox)
            {
                float enter, exit;
                if (RayBox(origin, direction, Box.min, Box.max, out enter, out exit) && enter >= 0f)
                {
                    best = enter;
                }
            }
            else
            {
                if (SegmentSegmentDistanceSq(A, B, origin, origin) <= Radius * Radius)
                {
                    return false;
                }
                float t;
                if (RaySphere(origin, direction, A, Radius, out t))
                {
                    best = Math.Min(best, t);
                }
                if (RaySphere(origin, direction, B, Radius, out t))
                {
                    best = Math.Min(best, t);
                }
                if (RayCylinder(origin, direction, A, B, Radius, out t))
                {
                    best = Math.Min(best, t);
                }
            }
            if (best > maxDistance)
            {
                return false;
            }
            distance = best;
            return true;
        }

        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float enter, out float exit)
        {
            enter = float.NegativeInfinity;
            exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                float ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (Math.Abs(da) < 1e-12f)
                {
                    if (oa < la || oa > ha)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
            }
            return enter <= exit && exit >= 0f;
        }

        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            float disc = b * b - cc;
            if (disc < 0f)
            {
                return false;
            }
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        private static bool RayCylinder(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = 0f;
            Vector3 axis = b - a;
            float length = axis.magnitude;
            if (length < 1e-6f)
            {
                return false;
            }
            axis /= length;
            Vector3 m = o - a;
            Vector3 dp = d - axis * Vector3.Dot(d, axis);
            Vector3 mp = m - axis * Vector3.Dot(m, axis);
            float qa = Vector3.Dot(dp, dp);
            if (qa < 1e-12f)
            {
                return false;
            }
            float qb = 2f * Vector3.Dot(dp, mp);
            float qc = Vector3.Dot(mp, mp) - r * r;
            float disc = qb * qb - 4f * qa * qc;
            if (disc < 0f)
            {
                return false;
            }
            t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
            float along = Vector3.Dot(m + d * t, axis);
            return t >= 0f && along >= 0f && along <= length;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSq = Vector3.Dot(ab, ab);
            if (lengthSq < 1e-12f)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
            return a + ab * t;
        }

        /// <summary>Squared distance between a segment and a box, by alternating projection (both are convex).</summary>
        private static float SegmentBoxDistanceSq(Vector3 a, Vector3 b, Bounds box)
        {
            Vector3 onSegment = ClosestOnSegment(a, b, box.center);
            Vector3 onBox = box.ClosestPoint(onSegment);
            for (int i = 0; i < 8; i++)
            {
                onSegment = ClosestOnSegment(a, b, onBox);
                onBox = box.ClosestPoint(onSegment);
            }
            return (onSegment - onBox).sqrMagnitude;
        }

        private static float SegmentSegmentDistanceSq(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f)
            {
                return r.sqrMagnitude;
            }
            if (a < 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).sqrMagnitude;
        }
    }
}
