/*
 * Event carrying one integer quality level, set by its constructor, for the event system's
 * subscribers.
 */
namespace IslandDefence
{
    public class CloudQualityChangedEvent : Meldelin.Event
    {
        public int QualityLevel;

        public CloudQualityChangedEvent(int qualityLevel)
        {
            QualityLevel = qualityLevel;
        }
    }
}
