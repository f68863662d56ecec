using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace IslandDefence
{
    /// <summary>
    /// Controller that is responsible for controlling the player's ability to select and highlight buildings.
    /// </summary>
    public class SelectionManager : Meldelin.LANBEVIAGameObject
    {
        //Bitmask for raycast collision using tooltip layer
        protected static int buildingBitmask;
        /// <summary>
        /// Hover lookups use a different layer from selection, so tooltips can come from objects
        /// that cannot be selected.
        /// </summary>
        protected static int tooltipBitmask;

        //Current highlighted/selected buildings
        protected Building highlightedBuilding;
        /// <summary>
        /// Kept apart from the highlight, because a selection must survive the cursor moving off
        /// the building.
        /// </summary>
        protected Building selectedBuilding;

        //Awake
        private void Awake()
        {
            //Init references
            buildingBitmask = Meldelin.Utilities.GetCollisionMask("Tower");
            // Both masks are static and are rewritten by every instance's Awake, so the last
            // manager to wake sets them for all instances.
            tooltipBitmask = Meldelin.Utilities.GetCollisionMask("Tooltip");

            //Event subscriptions
            Meldelin.EventSystem.Subscribe<StartConstructionEvent>(OnConstructionStarted, this);
        }

        //Handles highlighting and deselecting buildings
        private void Update()
        {
            //If mouse over UI we don't need to select or highlight an entity
            if(EventSystem.current.IsPointerOverGameObject())
            {
                // Returning here skips the Cancel key as well, so Escape does nothing while the
                // pointer is over UI.
                return;
            }

            //If escape key pressed, deselect the selected building
            if (Input.GetButtonDown("Cancel"))
            {
                // Clears the selection and publishes the cancel even when nothing was selected, so
                // listeners may get repeated cancels.
                selectedBuilding = null;
                Meldelin.EventSystem.Publish(new CancelSelectionEvent());
            }

            //Test for mouse over on building
            RaycastHit hit;
            // While a building is being placed, this falls through to the else branch, which
            // clears the highlight and lets a click drop the selection.
            if (!ConstructionManager.IsPlacingBuilding && Meldelin.Utilities.RaycastMousePosition(out hit, buildingBitmask))
            {
                //Get building
                Building newHighlighted = hit.collider.GetComponentInParent<Building>();

                //Building is null, return
                if(newHighlighted == null)
                {
                    // If a collider on the tower layer has no Building parent, the current
                    // highlight and selection are both left as they are.
                    return;
                }

                //If not the highlighted building, change highlight visual and send event
                if (newHighlighted != highlightedBuilding)
                {
                    // The event is published only when the highlight changes, not once per frame.
                    highlightedBuilding = newHighlighted;
                    Meldelin.EventSystem.Publish(new BuildingHighlightChangedEvent(newHighlighted));
                }

                //On click, update and publish selected building
                if (Input.GetButtonDown("Select"))
                {
                    // Clicking the building that is already selected publishes another selected
                    // event.
                    selectedBuilding = highlightedBuilding;
                    Meldelin.EventSystem.Publish(new BuildingSelectedEvent(highlightedBuilding));
                }
            }
            else
            {
                //Not on a building, cancel highlight and selection
                if (highlightedBuilding != null)
                {
                    highlightedBuilding = null;
                    // The null target tells listeners to remove any highlight visual.
                    Meldelin.EventSystem.Publish(new BuildingHighlightChangedEvent(null));
                }
   
                //Input given to deselect selected building
                if (selectedBuilding != null && Input.GetButtonDown("Select"))
                {
                    // A click on empty ground drops the selection only when one exists, so idle
                    // clicks publish nothing.
                    selectedBuilding = null;
                    Meldelin.EventSystem.Publish(new CancelSelectionEvent());
                }
            }
        }

        //When construction is started, clear the selection and highlighted buildings 
        private void OnConstructionStarted(StartConstructionEvent e)
        {
            // Both cleanups are conditional, so starting construction with nothing highlighted or
            // selected publishes no events.
            if (highlightedBuilding != null)
            {
                highlightedBuilding = null;
                Meldelin.EventSystem.Publish(new BuildingHighlightChangedEvent(null));
            }

            if (selectedBuilding != null)
            {
                selectedBuilding = null;
                Meldelin.EventSystem.Publish(new CancelSelectionEvent());
            }
        }

        /// <summary>
        /// Gets the entity under the mouse cursor
        /// </summary>
        /// <returns>Any entity under the mouse</returns>
        public static GameObject GetHoveredEntity()
        {
            //If mouse over UI we don't need to select or highlight an entity
            if (EventSystem.current.IsPointerOverGameObject())
            {
                // Returns null both over UI and when nothing is hit, so callers cannot tell these
                // two cases apart.
                return null;
            }

            //Test for mouse over on building
            RaycastHit hit;
            // Uses the tooltip mask that Awake set, so this returns no useful hit until a
            // SelectionManager has woken.
            if (!ConstructionManager.IsPlacingBuilding && Meldelin.Utilities.RaycastMousePosition(out hit, tooltipBitmask))
            {
                // Returns the collider's own object, not its Building parent.
                return hit.collider.gameObject;
            }

            // Also reached while a building is being placed.
            return null;
        }
    }
}
