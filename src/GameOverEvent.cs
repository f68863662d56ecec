namespace IslandDefence
{
    /// <summary>
    /// Published when the game ends (lives gone or the command centre destroyed); no payload.
    /// </summary>
    public class GameOverEvent : Meldelin.Event
    {
    }
}
