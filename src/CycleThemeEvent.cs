/*
 * Event subclass carrying an integer direction, set at construction and writable afterward.
 */
using UnityEngine;

namespace IslandDefence {
    public class CycleThemeEvent : Meldelin.Event {
        public CycleThemeEvent(int direction) => Direction = direction;
        
        public int Direction { get; set; }
    }
}
