namespace IslandDefence
{
    /// <summary>
    /// Published after a new wave has been generated and its spawn timers started; no payload.
    /// </summary>
    public class WaveStartedEvent : Meldelin.Event
    {
    }
}
