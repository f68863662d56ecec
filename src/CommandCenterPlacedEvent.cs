/*
 * Event class carrying no data beyond its Meldelin.Event base.
 */
using UnityEngine;

namespace IslandDefence
{
    public class CommandCenterPlacedEvent : Meldelin.Event
    { }
}
