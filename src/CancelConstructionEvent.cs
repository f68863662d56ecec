/*
 * Event with no data; ConstructionManager cancels a cancellable preview on it and deposits hide
 * their pointers.
 */
using UnityEngine;

namespace IslandDefence
{
	public class CancelConstructionEvent : Meldelin.Event
	{ }
}
