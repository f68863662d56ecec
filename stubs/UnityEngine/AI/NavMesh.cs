// Stand-in for the Unity engine's navigation queries (UnityEngine.AI.NavMesh, NavMeshPath, NavMeshPathStatus): the
// nav mesh is a height grid of 2-unit cells built by NavMeshSurface; paths are A* over it, around carving obstacles.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] CornerArray = new Vector3[0];

        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        /// <summary>A copy of the corner points, start to end.</summary>
        public Vector3[] corners
        {
            get { return (Vector3[])CornerArray.Clone(); }
        }

        /// <summary>Copies as many corners as fit into results; returns how many were copied.</summary>
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int count = Math.Min(results.Length, CornerArray.Length);
            Array.Copy(CornerArray, results, count);
            return count;
        }
    }

    public static class NavMesh
    {
        /// <summary>Ends further than this from the nav mesh are off it.</summary>
        internal const float SnapDistance = 5f;

        private static readonly List<NavGrid> grids = new List<NavGrid>();

        /// <summary>Kept as set; paths here are found in one call.</summary>
        public static int pathfindingIterationsPerFrame = 100;

        internal static void Add(NavGrid grid)
        {
            if (!grids.Contains(grid))
            {
                grids.Add(grid);
            }
        }

        internal static void Remove(NavGrid grid)
        {
            grids.Remove(grid);
        }

        /// <summary>
        /// A path over the nav mesh: both ends snap to the nearest walkable cell within a few units (else the
        /// path is PathInvalid and the call returns false); an unreachable target gives PathPartial, ending at
        /// the reachable cell nearest it. Area 0 (walkable) must be in areaMask.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.CornerArray = new Vector3[0];
            path.status = NavMeshPathStatus.PathInvalid;
            NavGrid grid;
            int startCell;
            Vector3 start;
            // Only bit 0, the walkable area, is read from areaMask, so other bits neither allow
            // nor block anything here, while Unity lets the mask choose among all its nav mesh
            // areas.
            if ((areaMask & 1) == 0 || !Snap(sourcePosition, SnapDistance, out grid, out startCell, out start))
            {
                return false;
            }
            int endCell;
            Vector3 end;
            if (!grid.Snap(targetPosition, SnapDistance, out endCell, out end))
            {
                return false;
            }
            bool complete;
            path.CornerArray = grid.FindPath(startCell, start, endCell, end, out complete);
            path.status = complete ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
            return true;
        }

        /// <summary>The nearest walkable, uncarved point within maxDistance on any built nav mesh.</summary>
        internal static bool Snap(Vector3 position, float maxDistance, out NavGrid grid, out int cell, out Vector3 point)
        {
            grid = null;
            cell = -1;
            point = position;
            float best = float.PositiveInfinity;
            foreach (NavGrid candidate in grids)
            {
                candidate.RefreshCarving();
                int c;
                Vector3 p;
                if (candidate.Snap(position, maxDistance, out c, out p) && (p - position).sqrMagnitude < best)
                {
                    best = (p - position).sqrMagnitude;
                    grid = candidate;
                    cell = c;
                    point = p;
                }
            }
            return grid != null;
        }
    }

    /// <summary>
    /// A built nav mesh: the height of the top walkable surface in each 2-unit cell, links between neighbouring
    /// cells whose heights differ by at most the agent's step, and an overlay of cells carved by obstacles.
    /// </summary>
    internal sealed class NavGrid
    {
        /// <summary>
        /// Unity builds its nav mesh from polygons fitted to the level; here walkable ground is a
        /// grid of 2-unit cells with one height each, so only the highest surface in a cell is
        /// walkable, with no second floor under it.
        /// </summary>
        public const float CellSize = 2f;
        public const float MaxStep = 0.4f;
        private const float AgentRadius = 0.5f;

        private const byte PlusX = 1, MinusX = 2, PlusZ = 4, MinusZ = 8;

        private readonly float originX, originZ;
        private readonly int width, length;
        private readonly float[] height;
        private readonly byte[] links;

        private readonly int[] carved;
        private int carveStamp;
        private long carveSignature;

        /// <summary>Paths found since the carved cells last changed, by their two ends.</summary>
        private readonly Dictionary<(int, int, float, float, float, float, float, float), (Vector3[], bool)> foundPaths =
            new Dictionary<(int, int, float, float, float, float, float, float), (Vector3[], bool)>();

        private readonly float[] cost;
        private readonly int[] parent;
        private readonly int[] seen;
        private int searchStamp;

        private NavGrid(float originX, float originZ, int width, int length)
        {
            this.originX = originX;
            this.originZ = originZ;
            this.width = width;
            this.length = length;
            int count = width * length;
            height = new float[count];
            links = new byte[count];
            carved = new int[count];
            cost = new float[count];
            parent = new int[count];
            seen = new int[count];
            for (int i = 0; i < count; i++)
            {
                height[i] = float.NaN;
            }
        }

        /// <summary>Rasterises the top surfaces of the given (solid, live) colliders.</summary>
        public static NavGrid Build(List<Collider> colliders)
        {
            if (colliders.Count == 0)
            {
                return new NavGrid(0f, 0f, 0, 0);
            }
            var shapes = new List<Bounds>();
            Bounds all = colliders[0].bounds;
            foreach (Collider c in colliders)
            {
                Bounds b = c.bounds;
                shapes.Add(b);
                all.Encapsulate(b);
            }
            float ox = (float)Math.Floor(all.min.x / CellSize) * CellSize;
            float oz = (float)Math.Floor(all.min.z / CellSize) * CellSize;
            int w = Math.Max(1, (int)Math.Ceiling((all.max.x - ox) / CellSize));
            int l = Math.Max(1, (int)Math.Ceiling((all.max.z - oz) / CellSize));
            var grid = new NavGrid(ox, oz, w, l);

            float top = all.max.y + 1f;
            float depth = top - all.min.y + 2f;
            const float inset = 0.05f;
            float[] offsets = { CellSize * 0.5f, inset, CellSize - inset };
            for (int k = 0; k < colliders.Count; k++)
            {
                Bounds b = shapes[k];
                int x0 = Math.Max(0, (int)Math.Floor((b.min.x - ox) / CellSize)), x1 = Math.Min(w - 1, (int)Math.Floor((b.max.x - ox) / CellSize));
                int z0 = Math.Max(0, (int)Math.Floor((b.min.z - oz) / CellSize)), z1 = Math.Min(l - 1, (int)Math.Floor((b.max.z - oz) / CellSize));
                for (int x = x0; x <= x1; x++)
                {
                    for (int z = z0; z <= z1; z++)
                    {
                        // The centre and the four corners of the cell: the highest surface among them.
                        float cellTop = float.NaN;
                        for (int s = 0; s < 5; s++)
                        {
                            float sx = ox + x * CellSize + (s == 0 ? offsets[0] : (s & 1) == 1 ? offsets[1] : offsets[2]);
                            float sz = oz + z * CellSize + (s == 0 ? offsets[0] : (s & 2) == 0 ? offsets[1] : offsets[2]);
                            float distance;
                            if (colliders[k].RaycastShape(new Vector3(sx, top, sz), Vector3.down, depth, out distance))
                            {
                                float y = top - distance;
                                cellTop = float.IsNaN(cellTop) ? y : Math.Max(cellTop, y);
                            }
                        }
                        int i = z * w + x;
                        if (!float.IsNaN(cellTop) && (float.IsNaN(grid.height[i]) || cellTop > grid.height[i]))
                        {
                            grid.height[i] = cellTop;
                        }
                    }
                }
            }

            for (int x = 0; x < w; x++)
            {
                for (int z = 0; z < l; z++)
                {
                    int i = z * w + x;
                    if (float.IsNaN(grid.height[i]))
                    {
                        continue;
                    }
                    if (x + 1 < w && Math.Abs(grid.height[i + 1] - grid.height[i]) <= MaxStep)
                    {
                        grid.links[i] |= PlusX;
                        grid.links[i + 1] |= MinusX;
                    }
                    if (z + 1 < l && Math.Abs(grid.height[i + w] - grid.height[i]) <= MaxStep)
                    {
                        grid.links[i] |= PlusZ;
                        grid.links[i + w] |= MinusZ;
                    }
                }
            }
            return grid;
        }

        public int CellCount
        {
            get { return width * length; }
        }

        private bool Open(int i)
        {
            return !float.IsNaN(height[i]) && carved[i] != carveStamp;
        }

        private Vector3 Centre(int i)
        {
            return new Vector3(originX + (i % width + 0.5f) * CellSize, height[i], originZ + (i / width + 0.5f) * CellSize);
        }

        /// <summary>Marks the cells under enabled carving obstacles (boxes grown by the agent's radius) as closed.</summary>
        public void RefreshCarving()
        {
            carveStamp++;
            if (width == 0)
            {
                return;
            }
            long signature = 0;
            foreach (NavMeshObstacle obstacle in NavMeshObstacle.Carving())
            {
                Transform t = obstacle.transform;
                Vector3 half = obstacle.size * 0.5f;
                Vector3 scale = t.lossyScale;
                var margin = new Vector3(
                    AgentRadius / Math.Max(1e-4f, Math.Abs(scale.x)), 0f, AgentRadius / Math.Max(1e-4f, Math.Abs(scale.z)));
                var area = new Bounds(t.TransformPoint(obstacle.center), Vector3.zero);
                for (int k = 0; k < 8; k++)
                {
                    var corner = new Vector3((k & 1) == 0 ? -half.x : half.x, (k & 2) == 0 ? -half.y : half.y, (k & 4) == 0 ? -half.z : half.z);
                    area.Encapsulate(t.TransformPoint(obstacle.center + corner));
                }
                int x0 = Math.Max(0, (int)Math.Floor((area.min.x - AgentRadius - originX) / CellSize));
                int x1 = Math.Min(width - 1, (int)Math.Floor((area.max.x + AgentRadius - originX) / CellSize));
                int z0 = Math.Max(0, (int)Math.Floor((area.min.z - AgentRadius - originZ) / CellSize));
                int z1 = Math.Min(length - 1, (int)Math.Floor((area.max.z + AgentRadius - originZ) / CellSize));
                for (int x = x0; x <= x1; x++)
                {
                    for (int z = z0; z <= z1; z++)
                    {
                        int i = z * width + x;
                        if (float.IsNaN(height[i]) || height[i] < area.min.y - 2f || height[i] > area.max.y + 2f)
                        {
                            continue;
                        }
                        Vector3 local = t.InverseTransformPoint(Centre(i)) - obstacle.center;
                        if (Math.Abs(local.x) <= half.x + margin.x && Math.Abs(local.z) <= half.z + margin.z)
                        {
                            if (carved[i] != carveStamp)
                            {
                                carved[i] = carveStamp;
                                signature += (long)(((ulong)(i + 1) * 0x9E3779B97F4A7C15UL) >> 8);
                            }
                        }
                    }
                }
            }
            if (signature != carveSignature)
            {
                carveSignature = signature;
                foundPaths.Clear();
            }
        }

        /// <summary>The nearest open cell within maxDistance, and the point of it nearest to the position.</summary>
        public bool Snap(Vector3 position, float maxDistance, out int cell, out Vector3 point)
        {
            cell = -1;
            point = position;
            if (width == 0)
            {
                return false;
            }
            int cx = (int)Math.Floor((position.x - originX) / CellSize);
            int cz = (int)Math.Floor((position.z - originZ) / CellSize);
            int reach = (int)Math.Ceiling(maxDistance / CellSize) + 1;
            float best = maxDistance * maxDistance;
            for (int x = Math.Max(0, cx - reach); x <= Math.Min(width - 1, cx + reach); x++)
            {
                for (int z = Math.Max(0, cz - reach); z <= Math.Min(length - 1, cz + reach); z++)
                {
                    int i = z * width + x;
                    if (!Open(i))
                    {
                        continue;
                    }
                    Vector3 p = ClosestPointInCell(position, i);
                    float d = (p - position).sqrMagnitude;
                    if (d <= best)
                    {
                        best = d;
                        cell = i;
                        point = p;
                    }
                }
            }
            return cell >= 0;
        }

        /// <summary>Whether one may step from cell i to its neighbour by (dx, dz), one of them zero.</summary>
        private bool CanStep(int i, int dx, int dz)
        {
            byte bit = dx > 0 ? PlusX : dx < 0 ? MinusX : dz > 0 ? PlusZ : MinusZ;
            return (links[i] & bit) != 0 && Open(i + dx + dz * width);
        }

        /// <summary>A* from start to end; corners simplified by line of sight. Not complete: ends nearest the target.</summary>
        public Vector3[] FindPath(int startCell, Vector3 start, int endCell, Vector3 end, out bool complete)
        {
            // The grid only changes through carving, so a repeated query is answered from the last search.
            var key = (startCell, endCell, start.x, start.y, start.z, end.x, end.y, end.z);
            (Vector3[], bool) known;
            if (foundPaths.TryGetValue(key, out known))
            {
                complete = known.Item2;
                return (Vector3[])known.Item1.Clone();
            }
            if (foundPaths.Count > 1024)
            {
                foundPaths.Clear();
            }
            Vector3[] corners = Search(startCell, start, endCell, end, out complete);
            foundPaths[key] = (corners, complete);
            return (Vector3[])corners.Clone();
        }

        private Vector3[] Search(int startCell, Vector3 start, int endCell, Vector3 end, out bool complete)
        {
            searchStamp++;
            int ex = endCell % width, ez = endCell / width;
            var open = new PriorityQueue<int, float>();
            seen[startCell] = searchStamp;
            cost[startCell] = 0f;
            parent[startCell] = -1;
            open.Enqueue(startCell, Estimate(startCell, ex, ez));
            int nearest = startCell;
            float nearestDistance = (Centre(startCell) - end).sqrMagnitude;
            complete = false;

            while (open.Count > 0)
            {
                int i;
                float priority;
                open.TryDequeue(out i, out priority);
                if (priority > cost[i] + Estimate(i, ex, ez) + 1e-3f)
                {
                    continue;
                }
                if (i == endCell)
                {
                    complete = true;
                    nearest = i;
                    break;
                }
                float toEnd = (Centre(i) - end).sqrMagnitude;
                if (toEnd < nearestDistance)
                {
                    nearestDistance = toEnd;
                    nearest = i;
                }
                int x = i % width, z = i / width;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        if ((dx == 0 && dz == 0) || x + dx < 0 || x + dx >= width || z + dz < 0 || z + dz >= length)
                        {
                            continue;
                        }
                        float stepCost;
                        if (dx == 0 || dz == 0)
                        {
                            if (!CanStep(i, dx, dz))
                            {
                                continue;
                            }
                            stepCost = CellSize;
                        }
                        else
                        {
                            // Diagonals only where both ways round the corner are open.
                            if (!CanStep(i, dx, 0) || !CanStep(i + dx, 0, dz) || !CanStep(i, 0, dz) || !CanStep(i + dz * width, dx, 0))
                            {
                                continue;
                            }
                            stepCost = CellSize * 1.41421356f;
                        }
                        int n = i + dx + dz * width;
                        float g = cost[i] + stepCost;
                        if (seen[n] != searchStamp || g < cost[n] - 1e-4f)
                        {
                            seen[n] = searchStamp;
                            cost[n] = g;
                            parent[n] = i;
                            open.Enqueue(n, g + Estimate(n, ex, ez));
                        }
                    }
                }
            }

            var cells = new List<int>();
            for (int i = nearest; i >= 0; i = parent[i])
            {
                cells.Add(i);
            }
            cells.Reverse();

            var points = new List<Vector3> { start };
            for (int k = 1; k < cells.Count - 1; k++)
            {
                points.Add(Centre(cells[k]));
            }
            Vector3 last = end;
            if (!complete)
            {
                last = ClosestPointInCell(end, nearest);
            }
            if (cells.Count > 1 || (last - start).sqrMagnitude > 0f)
            {
                points.Add(last);
            }
            return Simplify(points);
        }

        /// <summary>The point of one cell nearest to a position.</summary>
        private Vector3 ClosestPointInCell(Vector3 position, int cell)
        {
            int x = cell % width, z = cell / width;
            // Kept a hair inside, so the point lies in this cell and not on its neighbour's edge.
            const float inside = 0.01f;
            return new Vector3(
                Mathf.Clamp(position.x, originX + x * CellSize + inside, originX + (x + 1) * CellSize - inside),
                height[cell],
                Mathf.Clamp(position.z, originZ + z * CellSize + inside, originZ + (z + 1) * CellSize - inside));
        }

        private float Estimate(int i, int ex, int ez)
        {
            int dx = Math.Abs(i % width - ex), dz = Math.Abs(i / width - ez);
            int diagonal = Math.Min(dx, dz), straight = Math.Max(dx, dz) - diagonal;
            return (straight + diagonal * 1.41421356f) * CellSize;
        }

        /// <summary>Keeps a corner only where the straight line from the previous corner would leave open, linked cells.</summary>
        private Vector3[] Simplify(List<Vector3> points)
        {
            if (points.Count <= 2)
            {
                return points.ToArray();
            }
            // Unity places path corners on the nav mesh where the path bends; here the corners
            // kept are cell centres chosen by line of sight, so a path bends at cell centres
            // rather than hugging the obstacle's edge.
            var corners = new List<Vector3> { points[0] };
            int anchor = 0;
            for (int k = 2; k < points.Count; k++)
            {
                if (!Visible(points[anchor], points[k]))
                {
                    anchor = k - 1;
                    corners.Add(points[anchor]);
                }
            }
            corners.Add(points[points.Count - 1]);
            return corners.ToArray();
        }

        /// <summary>Walks the cells the segment crosses (in X and Z), each step between open, linked cells.</summary>
        private bool Visible(Vector3 a, Vector3 b)
        {
            float ax = (a.x - originX) / CellSize, az = (a.z - originZ) / CellSize;
            float bx = (b.x - originX) / CellSize, bz = (b.z - originZ) / CellSize;
            int x = Math.Min(width - 1, Math.Max(0, (int)Math.Floor(ax))), z = Math.Min(length - 1, Math.Max(0, (int)Math.Floor(az)));
            int tx = Math.Min(width - 1, Math.Max(0, (int)Math.Floor(bx))), tz = Math.Min(length - 1, Math.Max(0, (int)Math.Floor(bz)));
            float dx = bx - ax, dz = bz - az;
            int stepX = dx > 0 ? 1 : dx < 0 ? -1 : 0, stepZ = dz > 0 ? 1 : dz < 0 ? -1 : 0;
            float nextX = stepX == 0 ? float.PositiveInfinity : ((x + (stepX > 0 ? 1 : 0)) - ax) / dx;
            float nextZ = stepZ == 0 ? float.PositiveInfinity : ((z + (stepZ > 0 ? 1 : 0)) - az) / dz;
            float deltaX = stepX == 0 ? float.PositiveInfinity : 1f / Math.Abs(dx);
            float deltaZ = stepZ == 0 ? float.PositiveInfinity : 1f / Math.Abs(dz);
            int guard = width + length + 4;
            while ((x != tx || z != tz) && guard-- > 0)
            {
                int i = z * width + x;
                if (nextX < nextZ)
                {
                    if (x + stepX < 0 || x + stepX >= width || !CanStep(i, stepX, 0))
                    {
                        return false;
                    }
                    x += stepX;
                    nextX += deltaX;
                }
                else
                {
                    if (z + stepZ < 0 || z + stepZ >= length || !CanStep(i, 0, stepZ))
                    {
                        return false;
                    }
                    z += stepZ;
                    nextZ += deltaZ;
                }
            }
            return x == tx && z == tz;
        }
    }
}
