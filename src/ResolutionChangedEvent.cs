/*
 * Event carrying one integer resolution index, set by its constructor.
 */
namespace IslandDefence
{
    public class ResolutionChangedEvent : Meldelin.Event
    {
        public int ResolutionIndex;

        public ResolutionChangedEvent(int index)
        {
            ResolutionIndex = index;
        }
    }
}
