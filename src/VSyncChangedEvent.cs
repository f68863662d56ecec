/*
 * Event carrying one boolean flag, set by the constructor and writable afterwards through its
 * property.
 */
namespace IslandDefence
{
    public class VSyncChangedEvent : Meldelin.Event
    {
        public bool Enabled { get; set; }

        public VSyncChangedEvent(bool enabled)
        {
            Enabled = enabled;
        }
    }
}
