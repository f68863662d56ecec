/*
 * Shows a square of tiles around a building being placed, colouring each tile by whether that
 * single cell could take the building. SetSize builds a grid of tile instances keyed by grid
 * coordinate, and UpdateRendering seats each tile on the terrain and picks the good or bad
 * material from height, flatness, occupancy and resource checks. LateUpdate reruns that check once
 * the object has moved far enough. The prefab and materials are loaded once into statics shared by
 * all instances.
 */
using System.Collections.Generic;
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
    public class PlacementGridVisualiser : Meldelin.LANBEVIAGameObject
    {
        /// <summary>
        /// Extra tiles added to the grid's side length: a building of size 2 gets a 6 by 6 grid of
        /// 36 tiles.
        /// </summary>
        protected const int PADDING = 4;

        protected static GameObject placementBoxPrefab;
        protected static Material placeableMaterial;
        protected static Material nonPlaceableMaterial;

        /// <summary>
        /// While this is null, UpdateRendering returns without changing any tile.
        /// </summary>
        public Building BuildingBeingPlaced;

        /// <summary>
        /// Position at the last re-evaluation, which LateUpdate compares against.
        /// </summary>
        protected Vector3 lastPosition;
        protected Dictionary<Vector2, PlacementBoxRenderer> renderers;
        protected int size;

        protected class PlacementBoxRenderer
        {
            public GameObject Parent;
            public Renderer Renderer;
        }

        private void Awake()
        {
            if (placementBoxPrefab == null)
            {
                placementBoxPrefab = Resources.Load<GameObject>("Prefabs/Effects/Placement Square");
                placeableMaterial = Resources.Load<Material>("Materials/Placement Grid Good");
                nonPlaceableMaterial = Resources.Load<Material>("Materials/Placement Grid Bad");
            }
        }

        private void LateUpdate()
        {
            // The grid is only rebuilt after the object moves more than one unit from where it was
            // last rebuilt, to avoid re-evaluating every tile each frame.
            if (Vector3.Distance(transform.position, lastPosition) > 1f)
            {
                UpdateRendering();
                lastPosition = transform.position;
            }
        }

        public void SetSize(int size)
        {
            int numSquares = size + PADDING;
            // The grid is rebuilt only when the tile count changes; otherwise the existing tiles
            // are reused and only re-evaluated.
            if (renderers == null || (numSquares * numSquares != renderers.Count))
            {
                // Must build new grid
                DestroyAllChildren();
                renderers = new Dictionary<Vector2, PlacementBoxRenderer>(numSquares * numSquares);
                this.size = size;

                // Half the grid's width, subtracted so that the grid is centred on this object.
                float offset = (numSquares * Constants.UNIT_SIZE) / 2f;
                for (int x = 0; x < numSquares; x++)
                {
                    float realX = x * Constants.UNIT_SIZE;
                    for (int y = 0; y < numSquares; y++)
                    {
                        float realY = y * Constants.UNIT_SIZE;
                        GameObject instance = Instantiate(placementBoxPrefab, transform);
                        instance.transform.localPosition = new Vector3(realX - offset, 0f, realY - offset);
                        PlacementBoxRenderer pbr = new PlacementBoxRenderer();
                        pbr.Parent = instance;
                        pbr.Renderer = instance.GetComponentInChildren<Renderer>();
                        renderers.Add(new Vector2(x, y), pbr);
                    }
                }
            }
            UpdateRendering();
        }

        private void UpdateRendering()
        {
            if (BuildingBeingPlaced == null)
            {
                return;
            }
            Vector3 pos;
            float offset = ((size + PADDING) * Constants.UNIT_SIZE) / 2f;
            float nodeOffset = 2f;
            float yOffset = transform.position.y;
            bool canPlaceOnWater = BuildingBeingPlaced.CanPlaceOnWater;
            bool canPlaceOnGround = BuildingBeingPlaced.CanPlaceOnGround;
            foreach (Vector2 v in renderers.Keys)
            {
                PlacementBoxRenderer pbr = renderers[v];
                if (pbr == null)
                {
                    Debug.LogError("Renderer not found at " + v.x + "," + v.y);
                }
                pbr.Parent.transform.localPosition = new Vector3((v.x * Constants.UNIT_SIZE) - offset + nodeOffset,
                    0f, (v.y * Constants.UNIT_SIZE) - offset + nodeOffset);
                pos = pbr.Parent.transform.position;
                float height = MapController.GetHeightAt(pos.x, pos.z);
                Vector3 localPos = pbr.Parent.transform.localPosition;
                // Each tile follows the terrain height but never drops below a fixed floor, and
                // this object's own height is subtracted to give a local value.
                pbr.Parent.transform.localPosition = new Vector3(localPos.x, Mathf.Max(14.5f, height) - yOffset - 0.575f,
                    localPos.z);
                bool canPlaceWithinMap = false;
                // Above sea level, a tile needs a ground-placeable building, flat terrain and no
                // objection from CanBuildAt for a 1 by 1 cell. Below it, only a water-placeable
                // building and a free cell are needed.
                if (height > MapGenerator.SEA_LEVEL)
                {
                    canPlaceWithinMap = canPlaceOnGround && MapController.IsFlat(pos) &&
                                        MapController.CanBuildAt(pos, 1, 1) == null;
                }
                else
                {
                    // Water
                    canPlaceWithinMap = canPlaceOnWater && MapController.CanBuildAt(pos, 1, 1) == null;
                }

                if (this.BuildingBeingPlaced is ResourceHarvester rh)
                {
                    // If it's a resource harvester, must have the correct type of resource at this node
                    canPlaceWithinMap = canPlaceWithinMap && DetailGenerator.HasResourcesAtPosition(pbr.Parent.transform.position,
                        rh.Harvests);
                }
                else
                {
                    // Otherwise, cannot have any ores at this node
                    canPlaceWithinMap = canPlaceWithinMap && !DetailGenerator.HasResourcesAtPosition(pbr.Parent.transform.position,
                        HarvestableResourceType.Ore);
                }

                if (canPlaceWithinMap)
                {
                    pbr.Renderer.material = placeableMaterial;
                }
                else
                {
                    pbr.Renderer.material = nonPlaceableMaterial;
                }
            }
        }
    }
}
