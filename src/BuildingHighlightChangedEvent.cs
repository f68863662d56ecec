using UnityEngine;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Sent when a player changes which building is highlighted to another building or to none
    /// </summary>
    public class BuildingHighlightChangedEvent : Meldelin.Event
    {
        //Data
        public Building Target { get; set; }
        /// <summary>
        /// A null target means no building is highlighted any more.
        /// </summary>
        public BuildingHighlightChangedEvent(Building target)
        {
            // Null is passed when the cursor leaves all buildings or construction starts.
            Target = target;
        }
    }
}
