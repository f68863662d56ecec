using UnityEngine;
using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Indicates that the camera should be reset
    /// </summary>
    public class ResetCameraEvent : Meldelin.Event
    {
    }
}
