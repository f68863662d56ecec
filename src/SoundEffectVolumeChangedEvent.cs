/*
 * Event carrying one float volume value, set by its constructor, for its subscribers.
 */
namespace IslandDefence
{
    public class SoundEffectVolumeChangedEvent : Meldelin.Event
    {
        public float Value;

        public SoundEffectVolumeChangedEvent(float value)
        {
            Value = value;
        }
    }
}
