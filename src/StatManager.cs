using Meldelin;
using UnityEngine;

namespace IslandDefence
{
    /// <summary>
    /// Keeps lifetime statistics across games in PlayerPrefs and unlocks the achievements tied to
    /// them.
    /// </summary>
    public static class StatManager
    {
        /// <summary>
        /// Records one enemy destroyed by the player and its kill reward. Publishes the kill-count
        /// achievements on reaching 100, 250 and 1000 kills, and ACHIEVEMENT_LOTS_OF_CASH on
        /// reaching Constants.LOTS_OF_CASH_AMOUNT in rewards, each once when the total crosses
        /// it.
        /// </summary>
        public static void OnEnemyDestroyed(int cashReward)
        {
            int killsBefore = PlayerPrefs.GetInt(Constants.TOTAL_ENEMIES_DESTROYED_KEY, 0);
            int kills = killsBefore + 1;
            PlayerPrefs.SetInt(Constants.TOTAL_ENEMIES_DESTROYED_KEY, kills);

            int rewardsBefore = PlayerPrefs.GetInt(Constants.TOTAL_KILL_REWARDS_KEY, 0);
            int rewards = rewardsBefore + Mathf.Max(cashReward, 0);
            PlayerPrefs.SetInt(Constants.TOTAL_KILL_REWARDS_KEY, rewards);

            UnlockOnReaching(killsBefore, kills, 100, Constants.ACHIEVEMENT_100_ENEMIES);
            UnlockOnReaching(killsBefore, kills, 250, Constants.ACHIEVEMENT_250_ENEMIES);
            UnlockOnReaching(killsBefore, kills, 1000, Constants.ACHIEVEMENT_1000_ENEMIES);
            UnlockOnReaching(rewardsBefore, rewards, Constants.LOTS_OF_CASH_AMOUNT, Constants.ACHIEVEMENT_LOTS_OF_CASH);
        }

        private static void UnlockOnReaching(int before, int after, int threshold, string achievement)
        {
            if (before < threshold && after >= threshold)
            {
                EventSystem.Publish(new UnlockAchievementEvent(achievement));
            }
        }
    }
}
