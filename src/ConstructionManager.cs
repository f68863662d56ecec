/*
 * Drives building placement through shared static state. A StartConstructionEvent spawns a preview
 * instance of a prefab. Each Update then moves the preview under the mouse, snaps it to the grid,
 * asks it whether it can be placed, tints it and shows the reason in a tooltip. A click on a valid
 * spot places it, parents it under a common root that PlacedBuildings and PlacedHarvesters search,
 * publishes BuildingPlacedEvent and checks achievements; holding Multiplace starts another preview
 * of the same prefab. Game over and clear-everything force-cancel the preview and remove all
 * buildings, and destroyed towers lower TowersBuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class ConstructionManager : LANBEVIAGameObject
    {
        /// <summary>
        /// Compared using GetType equality, so only objects whose exact type is Tower count, not
        /// subclasses.
        /// </summary>
        protected static readonly Type TOWER_TYPE = typeof(Tower);

        protected static Building commandCenterPrefab;

        /// <summary>
        /// True while a preview instance exists. prefabBeingPlaced outlives the preview so that
        /// Multiplace can spawn the next one.
        /// </summary>
        public static bool IsPlacingBuilding
        {
            get
            {
                return buildingBeingPlaced != null;
            }
        }
        protected static Building buildingBeingPlaced = null;
        protected static Building prefabBeingPlaced = null;
        protected static Transform buildingParent;
        protected static PlacementGridVisualiser gridVisualiser;

        /// <summary>
        /// Searches only under buildingParent, so previews are not included; they stay at the scene
        /// root until placed.
        /// </summary>
        public static Building[] PlacedBuildings
        {
            get
            {
                return buildingParent.GetComponentsInChildren<Building>();
            }
        }

        public static ResourceHarvester[] PlacedHarvesters
        {
            get
            {
                return buildingParent.GetComponentsInChildren<ResourceHarvester>();
            }
        }

        public static int TowersBuilt { get; protected set; }
        
        protected RaycastHit placementHitInfo;
        protected int placementLayerMask;

        void Awake()
        {
            commandCenterPrefab = Resources.Load<Building>("Prefabs/Command Center");
            placementLayerMask = Utilities.GetCollisionMask("Ground", "Water");

            EventSystem.Subscribe<StartConstructionEvent>(OnStartConstruction, this);
            EventSystem.Subscribe<CancelConstructionEvent>(OnConstructionCancelled, this);
            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);
            EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this);
            EventSystem.Subscribe<BuildingDestroyedEvent>(OnBuildingDestroyed, this);

            // Each Awake creates a new root and overwrites the static reference.
            buildingParent = new GameObject("Placed Player Buildings").transform;
        }

        /// <summary>
        /// Created on first need and kept in a static field. It starts inactive and is shown only
        /// by StartConstruction.
        /// </summary>
        void CreatePlacementGridVisualiser()
        {
            if (gridVisualiser == null)
            {
                gridVisualiser = new GameObject("Grid Visualiser").AddComponent<PlacementGridVisualiser>();
                gridVisualiser.transform.SetParent(transform);
                gridVisualiser.gameObject.SetActive(false);
            }
        }

        void Update()
        {
            if (Input.GetButtonDown("Rotate Building"))
            {
                EventSystem.Publish(new RotateBuildingEvent());
            }

            // Clicks and cancels are ignored while the pointer is over UI, so a UI press doesn't
            // also place or cancel.
            bool cursorOverUI = UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();

            // Called every frame so that the deactivation in the else branch below always has an
            // object to act on.
            CreatePlacementGridVisualiser();
            
            if (buildingBeingPlaced != null && !cursorOverUI && buildingBeingPlaced.CanCancelConstruction && Input.GetButtonDown("Cancel"))
            {
                EventSystem.Publish<CancelConstructionEvent>(new CancelConstructionEvent());
            }
            
            if (buildingBeingPlaced != null)
            {
                UpdateBuildingLocation();
                
                // A hit with no collider gives an empty tag, which CanPlace reports as an invalid
                // location.
                string tag = placementHitInfo.collider == null ? string.Empty : placementHitInfo.collider.tag;
                string placementError = buildingBeingPlaced.CanPlace(tag);

                if (placementError == null)
                {
                    buildingBeingPlaced.RenderPlaceable();

                    TooltipManager.HideTooltipForPlacement();
                }
                else
                {
                    buildingBeingPlaced.RenderUnplaceable();

                    TooltipManager.ShowTooltipForPlacement(placementError);
                }

                if (placementError == null && Input.GetButtonDown("Select") && !cursorOverUI)
                {
                    buildingBeingPlaced.Place();
                    if (buildingBeingPlaced.GetType() == TOWER_TYPE)
                    {
                        TowersBuilt++;
                    }
                    // worldPositionStays true keeps the snapped position. Being under
                    // buildingParent is what makes the building appear in PlacedBuildings for
                    // CheckAchievements below.
                    buildingBeingPlaced.transform.SetParent(buildingParent, true);

                    EventSystem.Publish(new BuildingPlacedEvent(buildingBeingPlaced));

                    // Must run before the preview reference is cleared, because the sound name is
                    // read from it.
                    PlayPlacementSound();

                    // Cleared first so that CancelConstruction leaves the just-placed building
                    // alone instead of destroying it when it is cancellable.
                    buildingBeingPlaced = null;
                    CancelConstruction(false);

                    if (Input.GetButton("Multiplace"))
                    {
                        // Reuses the stored prefab, so StartConstruction spawns a fresh preview
                        // and placement continues.
                        EventSystem.Publish<StartConstructionEvent>(new StartConstructionEvent(prefabBeingPlaced));
                    }
                    else
                    {
                        prefabBeingPlaced = null;

                        TooltipManager.HideTooltipForPlacement();
                    }

                    CheckAchievements();
                }
            }
            else
            {
                gridVisualiser.gameObject.SetActive(false);
            }
        }

        private static void PlayPlacementSound()
        {
            SoundEffectManager.PlaySound(buildingBeingPlaced.PlaceSoundEffectName, Vector3.zero, true, 0.1f);
        }

        private static void CheckAchievements()
        {
            int towers = 0;

            // Starts with every TowerId and removes the Id of each placed tower. List.Remove drops
            // one entry and ignores Ids already removed, so an empty list means each Id has at
            // least one placed tower.
            List<Tower.TowerId> unplacedIDs = new List<Tower.TowerId>((Tower.TowerId[])System.Enum.GetValues(typeof(Tower.TowerId)));

            foreach (Building b in PlacedBuildings)
            {
                if (b != null && b.GetType() == TOWER_TYPE)
                {
                    towers++;
                    unplacedIDs.Remove((b as Tower).Id);
                }
            }

            // Both checks run after every placement, so an unlock event is published again each
            // time its condition holds.
            if (towers >= 20)
            {
                EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_PRECIOUS_REAL_ESTATE));
            }

            if (unplacedIDs.Count == 0)
            {
                EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_ALL_TOWERS));
            }
        }

        void OnStartConstruction(StartConstructionEvent e)
        {
            StartConstruction(e.Target);
        }

        void OnConstructionCancelled(CancelConstructionEvent e)
        {
            CancelConstruction(false);
        }

        void OnGameOver(GameOverEvent e)
        {
            CancelConstruction(true);

            // The preview was already destroyed immediately, so FindObjectsOfType doesn't return
            // it here.
            Building[] buildings = FindObjectsOfType<Building>();
            foreach (Building b in buildings)
            {
                b.RemoveFromGame();
            }
        }

        void OnClearEverything(ClearEverythingEvent e)
        {
            CancelConstruction(true);

            Building[] buildings = FindObjectsOfType<Building>();
            foreach (Building b in buildings)
            {
                b.RemoveFromGame();
            }

            // Set to zero regardless of what the destroyed events above left it at.
            TowersBuilt = 0;
        }

        void OnBuildingDestroyed(BuildingDestroyedEvent e)
        {
            // Counts only exact Tower types, matching the increment in Update, and never lets the
            // counter fall below zero.
            if (e.Target.GetType() == TOWER_TYPE)
            {
                TowersBuilt--;
                if (TowersBuilt < 0)
                {
                    TowersBuilt = 0;
                }
            }
        }

        private void UpdateBuildingLocation()
        {
            // When the raycast against ground and water reports no hit, the preview and grid stay
            // where they were.
            if (Utilities.RaycastMousePosition(out placementHitInfo, placementLayerMask))
            {
                Vector3 pos = placementHitInfo.point;

                // Half the footprint in world units, rounded to whole units.
                int halfUnitOffsetX = Mathf.RoundToInt(buildingBeingPlaced.Size.Width / 2f * Constants.UNIT_SIZE);
                int halfUnitOffsetZ = Mathf.RoundToInt(buildingBeingPlaced.Size.Length / 2f * Constants.UNIT_SIZE);

                // Normalise the building position to the nearest grid space
                pos.x = Mathf.Round(pos.x - halfUnitOffsetX);
                // Shifting by half the footprint, rounding, cutting to a multiple of UNIT_SIZE and
                // shifting back puts the footprint's edge on a grid line. C#'s % keeps the sign,
                // so negative coordinates are cut toward zero.
                pos.x = pos.x - (pos.x % Constants.UNIT_SIZE);
                pos.x = pos.x + halfUnitOffsetX;
                pos.z = Mathf.Round(pos.z - halfUnitOffsetZ);
                pos.z = pos.z - (pos.z % Constants.UNIT_SIZE);
                pos.z = pos.z + halfUnitOffsetZ;

                // Apply the terrain's height to the placement
                pos.y = Mathf.Max(MapController.GetHeightAt(pos.x, pos.z), MapGenerator.SEA_LEVEL);

                // Where the terrain lies below SEA_LEVEL, the y set above is raised to sea level,
                // so previews over water sit at the surface.
                buildingBeingPlaced.transform.position = pos;

                gridVisualiser.transform.position = pos;
            }
        }

        /// <summary>
        /// Replaces any cancellable preview and instantiates the prefab as the new one. It then
        /// shows the grid sized to the building's Width and positions the preview at once, so its
        /// first frame already appears under the cursor.
        /// </summary>
        private void StartConstruction(Building buildingPrefab)
        {
            CancelConstruction(false);
            prefabBeingPlaced = buildingPrefab;

            buildingBeingPlaced = (Instantiate(buildingPrefab.gameObject)).GetComponent<Building>();

            CreatePlacementGridVisualiser();
            if (!gridVisualiser.isActiveAndEnabled)
            {
                gridVisualiser.gameObject.SetActive(true);
            }

            gridVisualiser.SetSize(buildingBeingPlaced.Size.Width);
            gridVisualiser.BuildingBeingPlaced = buildingBeingPlaced;
            
            UpdateBuildingLocation();
        }

        /// <summary>
        /// A non-forced cancel respects CanCancelConstruction; a forced one from game over or
        /// clear-everything always destroys the preview. DestroyImmediate removes it at once rather
        /// than at the end of the frame.
        /// </summary>
        private void CancelConstruction(bool forced = false)
        {
            if (buildingBeingPlaced != null)
            {
                if (forced || buildingBeingPlaced.CanCancelConstruction)
                {
                    DestroyImmediate(buildingBeingPlaced.gameObject);
                    buildingBeingPlaced = null;
                }
            }
        }
    }
}
