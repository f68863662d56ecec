namespace IslandDefence
{
    /// <summary>
    /// Published with a finished game's result so it can be sent to the leaderboard.
    /// </summary>
    public class UpdateHighScoreEvent : Meldelin.Event
    {
        public UpdateHighScoreEvent(int waveReached, int score)
        {
            WaveReached = waveReached;
            Score = score;
        }

        /// <summary>
        /// The wave number reached, as EnemySpawnManager.CurrentWaveNumber.
        /// </summary>
        public int WaveReached { get; protected set; }

        public int Score { get; protected set; }
    }
}
