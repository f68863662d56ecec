// Stand-in for the NavMeshComponents package's NavMeshSurface (UnityEngine.AI): bakes the top surfaces of the
// enabled, solid colliders on its layers into the stand-in's nav mesh grid (2-unit cells).
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        /// <summary>
        /// The layers whose colliders are baked. Every collider in the scene is collected: the package's
        /// collectObjects setting is left out, since its enum (UnityEngine.AI.CollectObjects) lives in the game's
        /// own assembly, which the stand-ins cannot see, and no script sets it.
        /// </summary>
        public LayerMask layerMask = -1;

        [NonSerialized]
        private NavGrid grid;

        /// <summary>Rebuilds this surface's nav mesh from the colliders now in the scene.</summary>
        public void BuildNavMesh()
        {
            if (grid != null)
            {
                NavMesh.Remove(grid);
            }
            var sources = new List<Collider>();
            foreach (Collider c in PhysicsWorld.LiveColliders(layerMask))
            {
                if (!c.isTrigger)
                {
                    sources.Add(c);
                }
            }
            grid = NavGrid.Build(sources);
            if (isActiveAndEnabled)
            {
                NavMesh.Add(grid);
            }
        }

        private void OnEnable()
        {
            if (grid != null)
            {
                NavMesh.Add(grid);
            }
        }

        private void OnDisable()
        {
            if (grid != null)
            {
                NavMesh.Remove(grid);
            }
        }

        public override string ToString()
        {
            return "NavMeshSurface " + (grid == null ? "not built" : grid.CellCount + " cells");
        }
    }
}
