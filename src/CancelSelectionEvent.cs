using UnityEngine;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Indicates that the current building selection has been cancelled
    /// </summary>
    public class CancelSelectionEvent : Meldelin.Event
    {
    }
}
