/*
 * Event carrying one integer quality level, set by the constructor and writable afterwards.
 */
namespace IslandDefence
{
    public class ShadowQualityChangedEvent : Meldelin.Event
    {
        public int QualityLevel { get; set; }

        public ShadowQualityChangedEvent(int level)
        {
            QualityLevel = level;
        }
    }
}
