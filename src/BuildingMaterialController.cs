/*
 * Swaps a building's renderer materials between shared placeable and unplaceable preview materials
 * and the building's own originals.
 */
using UnityEngine;

namespace IslandDefence
{
    public class BuildingMaterialController
    {
        public Renderer[] Renderers { get; protected set; }
        public Material[] OriginalMaterials { get; protected set; }

        /// <summary>
        /// Static, so they are loaded once and shared by every controller.
        /// </summary>
        protected static Material unplaceableMaterial;
        protected static Material placeableMaterial;
        
        /// <summary>
        /// Must be called before any other method, since both arrays start null. The originals are
        /// stored by index to match Renderers, so ResetRenderMaterials gives each renderer back its
        /// own. Only the main material of each renderer is tracked and swapped.
        /// </summary>
        public void SetRenderers(Renderer[] renderers)
        {
            Renderers = renderers;
            OriginalMaterials = new Material[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                OriginalMaterials[i] = renderers[i].material;
            }
        }

        /// <summary>
        /// Unlike SetPlaceable and SetUnplaceable, this takes any material and loads nothing.
        /// </summary>
        public void SetRenderMaterial(Material mat)
        {
            foreach (Renderer r in Renderers)
            {
                r.material = mat;
            }
        }

        public void ResetRenderMaterials()
        {
            for (int i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].material = OriginalMaterials[i];
            }
        }

        public void SetPlaceable()
        {
            // Needed because the static materials stay null until the first preview tint.
            LoadPlacementMaterials();

            foreach (Renderer r in Renderers)
            {
                r.material = placeableMaterial;
            }
        }

        public void SetUnplaceable()
        {
            LoadPlacementMaterials();

            foreach (Renderer r in Renderers)
            {
                r.material = unplaceableMaterial;
            }
        }

        private void LoadPlacementMaterials()
        {
            if (unplaceableMaterial != null)
            { // Only 1 is checked because both get loaded at the same time
                return;
            }

            placeableMaterial = Resources.Load<Material>("Materials/Building Placeable");
            unplaceableMaterial = Resources.Load<Material>("Materials/Building Unplaceable");
        }
    }
}
