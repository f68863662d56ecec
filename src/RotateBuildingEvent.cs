/*
 * Empty event type; subscribers react to its publication alone.
 */
using UnityEngine;

namespace IslandDefence
{
    public class RotateBuildingEvent : Meldelin.Event
    {
		
    }
}
