namespace IslandDefence
{
    /// <summary>
    /// Published when EnemyPathManager.CanStartGame flips, i.e. when a complete enemy path to
    /// start a game with appears or goes away.
    /// </summary>
    public class GameReadyStateChangedEvent : Meldelin.Event
    {
        public GameReadyStateChangedEvent(bool canStartGame)
        {
            CanStartGame = canStartGame;
        }

        public bool CanStartGame { get; protected set; }
    }
}
