using UnityEngine;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Indicates that a new theme has been selected
    /// </summary>
    public class ThemeUpdatedEvent : Meldelin.Event
    {
        //The new theme index
        public int NewThemeIndex { get; set; }

        //Constructor
        public ThemeUpdatedEvent(int newThemeIndex)
        {
            // Stores the index as given; no range check is made here.
            NewThemeIndex = newThemeIndex;
        }
    }
}
