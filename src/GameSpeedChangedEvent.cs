namespace IslandDefence
{
    /// <summary>
    /// Published to set the game speed (the time scale): 0 paused, 1 normal, higher is faster.
    /// </summary>
    public class GameSpeedChangedEvent : Meldelin.Event
    {
        public GameSpeedChangedEvent(float speed)
        {
            Speed = speed;
        }

        public float Speed { get; protected set; }
    }
}
