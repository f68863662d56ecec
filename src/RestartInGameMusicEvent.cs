using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Event sent to restart the in-game music from the beginning
    /// </summary>
    public class RestartInGameMusicEvent : Meldelin.Event
    {
    }
}
