/*
 * Event carrying a building that has just been placed.
 */
using UnityEngine;

namespace IslandDefence
{
	public class BuildingPlacedEvent : Meldelin.Event
	{ 
		public Building Target;

		public BuildingPlacedEvent(Building target)
		{
			Target = target;
		}
	}
}
