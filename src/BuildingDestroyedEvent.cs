/*
 * Event carrying the building that is about to be destroyed.
 */
using UnityEngine;

namespace IslandDefence
{
    public class BuildingDestroyedEvent : Meldelin.Event
    {
        public Building Target;

        public BuildingDestroyedEvent(Building target)
        {
            Target = target;
        }
    }
}
