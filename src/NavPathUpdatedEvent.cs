/*
 * An empty event type that carries no data, so only its arrival matters.
 */
using Meldelin;
using UnityEngine;

namespace IslandDefence
{
	public class NavPathUpdatedEvent : Meldelin.Event
	{
	}
}
