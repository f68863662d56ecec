namespace IslandDefence
{
    /// <summary>
    /// Published to clear the current game and its map state, e.g. on returning to the main menu or restarting; no payload.
    /// </summary>
    public class ClearEverythingEvent : Meldelin.Event
    {
    }
}
