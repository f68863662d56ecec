/*
 * An empty event that MapController publishes once a new map exists.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	public class MapGeneratedEvent : Meldelin.Event
	{
	}
}
