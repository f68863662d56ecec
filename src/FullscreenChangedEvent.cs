/*
 * Event carrying one boolean value, set by the constructor and still writable afterwards through
 * its property.
 */
namespace IslandDefence
{
    public class FullscreenChangedEvent : Meldelin.Event
    {
        public bool Value { get; set; }

        public FullscreenChangedEvent(bool value)
        {
            Value = value;
        }
    }
}
