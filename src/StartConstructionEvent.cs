/*
 * Event carrying the building whose construction starts, set in the constructor.
 */
using UnityEngine;

namespace IslandDefence
{
    public class StartConstructionEvent : Meldelin.Event
    {
        public Building Target;

        public StartConstructionEvent(Building target)
        {
            Target = target;
        }
    }
}
