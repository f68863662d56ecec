// Stand-in for the Unity engine's UnityEngine.AI.NavMeshAgent: each frame (after Update) it moves its transform along
// its path's corners at its speed, facing the way it goes, and drops the path on reaching the end.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        /// <summary>How far an agent may be from the nav mesh, or from a path handed to SetPath, and still use it.</summary>
        private const float Reach = 2f;

        public float speed = 3.5f;
        public bool isStopped;

        [NonSerialized]
        private Vector3[] corners;
        [NonSerialized]
        private int next;
        [NonSerialized]
        private NavMeshPathStatus status = NavMeshPathStatus.PathComplete;

        static NavMeshAgent()
        {
            Host.Register(FramePhase.Navigation, MoveAll);
        }

        public NavMeshAgent()
        {
            agents.Add(this);
        }

        public bool hasPath
        {
            get { return corners != null; }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return status; }
        }

        /// <summary>Whether the agent stands on (within a short reach of) an open cell of a built nav mesh.</summary>
        public bool isOnNavMesh
        {
            get
            {
                NavGrid grid;
                int cell;
                Vector3 point;
                return isActiveAndEnabled && NavMesh.Snap(transform.position, Reach, out grid, out cell, out point);
            }
        }

        /// <summary>Where the agent is (the stand-in moves the transform directly).</summary>
        public Vector3 nextPosition
        {
            get { return transform.position; }
        }

        /// <summary>The rest of the path: where the agent is, then the corners still ahead.</summary>
        public NavMeshPath path
        {
            get
            {
                var result = new NavMeshPath();
                if (corners != null)
                {
                    var rest = new List<Vector3> { transform.position };
                    for (int i = next; i < corners.Length; i++)
                    {
                        rest.Add(corners[i]);
                    }
                    result.CornerArray = rest.ToArray();
                    result.status = status;
                }
                return result;
            }
        }

        /// <summary>
        /// Follows the given path from the point of it nearest the agent. A path that is invalid, empty or does
        /// not pass within reach of the agent is refused: the agent is left without a path and false returned.
        /// </summary>
        public bool SetPath(NavMeshPath path)
        {
            corners = null;
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.CornerArray.Length == 0 || !isOnNavMesh)
            {
                return false;
            }
            Vector3[] points = path.corners;
            Vector3 here = transform.position;
            int segment = -1;
            float best = Reach * Reach;
            for (int i = 0; i < points.Length; i++)
            {
                Vector3 a = points[i], b = i + 1 < points.Length ? points[i + 1] : points[i];
                float d = (Shape.ClosestOnSegment(a, b, here) - here).sqrMagnitude;
                if (d <= best)
                {
                    best = d;
                    segment = i;
                }
            }
            if (segment < 0)
            {
                return false;
            }
            corners = points;
            next = Math.Min(segment + 1, points.Length - 1);
            status = path.status;
            return true;
        }

        /// <summary>Computes a path from where the agent is and follows it (a partial one too).</summary>
        public bool SetDestination(Vector3 target)
        {
            corners = null;
            var found = new NavMeshPath();
            if (!isOnNavMesh || !NavMesh.CalculatePath(transform.position, target, -1, found))
            {
                return false;
            }
            corners = found.CornerArray;
            next = Math.Min(1, corners.Length - 1);
            status = found.status;
            return true;
        }

        private static void MoveAll()
        {
            agents.RemoveAll(a => a.destroyed);
            foreach (NavMeshAgent agent in agents.ToArray())
            {
                if (agent.corners != null && !agent.isStopped && agent.isActiveAndEnabled && agent.gameObject.InScene)
                {
                    agent.Move(Time.deltaTime);
                }
            }
        }

        private void Move(float dt)
        {
            Vector3 position = transform.position;
            Vector3 start = position;
            float left = speed * dt;
            while (left > 0f && next < corners.Length)
            {
                Vector3 toCorner = corners[next] - position;
                float distance = toCorner.magnitude;
                if (distance <= left)
                {
                    position = corners[next];
                    left -= distance;
                    next++;
                }
                else
                {
                    position += toCorner * (left / distance);
                    left = 0f;
                }
            }
            Vector3 heading = position - start;
            heading.y = 0f;
            if (heading.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.LookRotation(heading);
            }
            transform.position = position;
            if (next >= corners.Length)
            {
                corners = null;
            }
        }

        public override string ToString()
        {
            string route = corners == null ? "no path" : "path " + (corners.Length - next) + " corners to " + corners[corners.Length - 1] + " " + status;
            return "NavMeshAgent speed " + speed.ToString("0.##") + " " + route + (isStopped ? " stopped" : "");
        }
    }
}
