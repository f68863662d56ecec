using UnityEngine.Events;

namespace IslandDefence
{
    /// <summary>
    /// Event sent to fade from the menu music to the in-game music
    /// </summary>
    public class FadeInGameMusicEvent : Meldelin.Event
    {
    }
}
