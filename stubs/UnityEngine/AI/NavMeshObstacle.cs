// Stand-in for the Unity engine's UnityEngine.AI.NavMeshObstacle: a box (center, size, in the object's space) that,
// while enabled and carving, closes the nav mesh cells under it.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour
    {
        private static readonly List<NavMeshObstacle> all = new List<NavMeshObstacle>();

        public bool carving;
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public NavMeshObstacle()
        {
            all.Add(this);
        }

        /// <summary>The enabled, carving obstacles on active scene objects.</summary>
        internal static List<NavMeshObstacle> Carving()
        {
            all.RemoveAll(o => o.destroyed);
            var found = new List<NavMeshObstacle>();
            foreach (NavMeshObstacle o in all)
            {
                if (o.carving && o.isActiveAndEnabled && o.gameObject.InScene)
                {
                    found.Add(o);
                }
            }
            return found;
        }

        public override string ToString()
        {
            return "NavMeshObstacle size " + size + (carving ? " carving" : "") + (enabled ? "" : " disabled");
        }
    }
}
