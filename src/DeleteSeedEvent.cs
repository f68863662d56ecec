/*
 * Event carrying one integer seed value, set by its constructor.
 */
namespace IslandDefence
{
    public class DeleteSeedEvent : Meldelin.Event
    {
        public int Seed;

        public DeleteSeedEvent(int seed)
        {
            Seed = seed;
        }
    }
}
