/*
 * Event carrying one integer seed value, set by its constructor.
 */
namespace IslandDefence
{
    public class SaveSeedEvent : Meldelin.Event
    {
        public int Seed;

        public SaveSeedEvent(int seed)
        {
            Seed = seed;
        }
    }
}
