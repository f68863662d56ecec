using UnityEngine;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Sent when a player selects a building
    /// </summary>
    public class BuildingSelectedEvent : Meldelin.Event
    {
        //Data
        public Building Target { get; set; }
        /// <summary>
        /// Leaves Target null until it is assigned.
        /// </summary>
        public BuildingSelectedEvent() { }
        public BuildingSelectedEvent(Building target)
        {
            // Whoever receives this event reads the target from it.
            Target = target;
        }
    }
}
