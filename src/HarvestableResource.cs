/*
 * Marks a resource deposit with a bouncing pointer while the player is placing a harvester for its
 * resource type, and remembers which building occupies the deposit. The pointer is shown on
 * StartConstructionEvent only when the deposit is free, and it is hidden on cancel, placement or
 * clear-everything. The occupant is set by the first placed building within BUILT_ON_MIN_DISTANCE
 * and cleared when that building is destroyed or everything is cleared.
 */
using DG.Tweening;
using UnityEngine;
using Meldelin;

namespace IslandDefence
{
    public class HarvestableResource : LANBEVIAGameObject
    {
        /// <summary>
        /// Any placed building closer than 3 world units claims the deposit, whether it is a
        /// harvester or not.
        /// </summary>
        private const float BUILT_ON_MIN_DISTANCE = 3;

        private static readonly System.Type RESOURCE_BUILDING_TYPE = typeof(ResourceHarvester);

        public HarvestableResourceType Type;
        public GameObject Pointer;

        private Building occupant;
        private Vector3 pointerStartPos;

        void Start()
        {
            EventSystem.Subscribe<StartConstructionEvent>(OnConstructionStarted, this);
            EventSystem.Subscribe<ClearEverythingEvent>(OnClearEverything, this);
            EventSystem.Subscribe<CancelConstructionEvent>(OnCancelConstruction, this);
            EventSystem.Subscribe<BuildingPlacedEvent>(OnBuildingPlaced, this);
            EventSystem.Subscribe<BuildingDestroyedEvent>(OnBuildingDestroyed, this);

            // Saved once so that every show restarts the jump from the same spot, not from
            // wherever a killed tween left it.
            pointerStartPos = Pointer.transform.localPosition;
            
            HidePointer();
        }

        void OnDestroy()
        {
            EventSystem.Unsubscribe<StartConstructionEvent>(OnConstructionStarted, this);
            EventSystem.Unsubscribe<ClearEverythingEvent>(OnClearEverything, this);
            EventSystem.Unsubscribe<CancelConstructionEvent>(OnCancelConstruction, this);
            EventSystem.Unsubscribe<BuildingPlacedEvent>(OnBuildingPlaced, this);
            EventSystem.Unsubscribe<BuildingDestroyedEvent>(OnBuildingDestroyed, this);
        }

        private void OnConstructionStarted(StartConstructionEvent e)
        {
            // Exact-type check, so subclasses of ResourceHarvester never show the pointer.
            if (e.Target.GetType() == RESOURCE_BUILDING_TYPE && (e.Target as ResourceHarvester).Harvests == Type)
            {
                ShowPointer();
            }
        }

        private void OnClearEverything(ClearEverythingEvent e)
        {
            occupant = null;

            HidePointer();
        }

        private void OnCancelConstruction(CancelConstructionEvent e)
        {
            HidePointer();
        }

        private void OnBuildingPlaced(BuildingPlacedEvent e)
        {
            HidePointer();

            // A placement hides the pointers on every deposit, but only a free deposit can take a
            // new occupant.
            if (occupant == null && Vector3.Distance(transform.position, e.Target.transform.position) < BUILT_ON_MIN_DISTANCE)
            {
                occupant = e.Target;
            }
        }

        private void OnBuildingDestroyed(BuildingDestroyedEvent e)
        {
            if (e.Target == occupant)
            {
                occupant = null;
            }
        }

        private void ShowPointer()
        {
            if (occupant == null)
            {
                Pointer.SetActive(true);
                Pointer.transform.localPosition = pointerStartPos;
                // Jump height 6, one jump per one-second loop, repeating forever until DOKill; a
                // jump left from an earlier show is killed first.
                Pointer.transform.DOKill();
                Pointer.transform.DOLocalJump(Pointer.transform.localPosition, 6, 1, 1f).SetLoops(-1);
            }
        }

        private void HidePointer()
        {
            // Start also calls this, and the check skips the work when no pointer object is
            // assigned or it has been destroyed.
            if (Pointer != null)
            {
                Pointer.SetActive(false);
                Pointer.transform.DOKill();
            }
        }
    }
}
