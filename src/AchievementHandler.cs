using Meldelin;
using Steamworks;
using UnityEngine;

namespace IslandDefence
{
    public class AchievementHandler : LANBEVIAGameObject
    {
        private void Start()
        {
            EventSystem.Subscribe<UnlockAchievementEvent>(UnlockAchievement, this);

            EventSystem.Subscribe<WaveFinishedEvent>(OnWaveCompleted, this);
            EventSystem.Subscribe<GameOverEvent>(OnGameOver, this);
        }

        private void Update()
        {
            if (Input.GetButtonDown("Pay Respects"))
            {
                EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_PAY_RESPECTS));
            }
        }

        private void UnlockAchievement(UnlockAchievementEvent e)
        {
            SteamUserStats.SetAchievement(e.AchievementName);
            if (e.AchievementName == Constants.ACHIEVEMENT_PAY_RESPECTS)
            {
                SteamUserStats.StoreStats();
            }
        }

        private void OnWaveCompleted(WaveFinishedEvent e)
        {
            int nextWave = EnemySpawnManager.CurrentWaveNumber + 1;
            if (nextWave == 10)
            {
                switch (PlayerSettings.CurrentTheme)
                {
                    case 0:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_EASY));
                        break;
                    case 1:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_MEDIUM));
                        break;
                    case 2:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_HARD));
                        break;
                }
            }
            if (nextWave == 25)
            {
                switch (PlayerSettings.CurrentTheme)
                {
                    case 0:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_EASY));
                        break;
                    case 1:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_MEDIUM));
                        break;
                    case 2:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_HARD));
                        break;
                }
            }
            if (nextWave == 50)
            {
                switch (PlayerSettings.CurrentTheme)
                {
                    case 0:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_EASY));
                        break;
                    case 1:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_MEDIUM));
                        break;
                    case 2:
                        EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_HARD));
                        break;
                }
            }
        }

        private void OnGameOver(GameOverEvent e)
        {
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_COMPLETE_A_GAME));
        }

#if UNITY_EDITOR
        [UnityEditor.MenuItem("Steam/Unlock All")]
#endif
        public static void UnlockAll()
        {
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_100_ENEMIES));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_250_ENEMIES));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_1000_ENEMIES));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_ALL_TOWERS));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_COMPLETE_A_GAME));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_FULLY_UPGRADED));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LOTS_OF_CASH));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_PRECIOUS_REAL_ESTATE));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_EASY));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_EASY));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_EASY));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_MEDIUM));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_MEDIUM));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_MEDIUM));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_10_HARD));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_25_HARD));
            EventSystem.Publish(new UnlockAchievementEvent(Constants.ACHIEVEMENT_LVL_50_HARD));
        }
    }
}
