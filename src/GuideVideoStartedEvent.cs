/*
 * Event with no data; it only signals that a guide video has started.
 */
namespace IslandDefence
{
    public class GuideVideoStartedEvent : Meldelin.Event
    {
    }
}
