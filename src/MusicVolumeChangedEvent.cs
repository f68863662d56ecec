/*
 * Event carrying one float volume value, set by its constructor.
 */
namespace IslandDefence
{
    public class MusicVolumeChangedEvent : Meldelin.Event
    {
        public float Value;

        public MusicVolumeChangedEvent(float value)
        {
            Value = value;
        }
    }
}
