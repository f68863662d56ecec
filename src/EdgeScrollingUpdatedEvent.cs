/*
 * Event carrying one boolean flag, set by the constructor and still writable afterwards through
 * its property.
 */
namespace IslandDefence
{
    public class EdgeScrollingUpdatedEvent : Meldelin.Event
    {
        public bool Enabled { get; set; }

        public EdgeScrollingUpdatedEvent(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
