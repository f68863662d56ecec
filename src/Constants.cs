namespace IslandDefence
{
    /// <summary>
    /// Game-wide values: theme rules, economy, lives, enemy size classes, PlayerPrefs keys,
    /// leaderboard names and achievement ids. Theme indexes run 0 tropical (Easy), 1 arctic
    /// (Normal), 2 alien (Hard).
    /// </summary>
    public static class Constants
    {
        // Themes and difficulty

        public const int NUM_THEMES = 3;

        /// <summary>
        /// Difficulty shown for each theme index.
        /// </summary>
        public static readonly string[] THEME_DIFFICULTY_NAMES = new string[] { "Easy", "Normal", "Hard" };

        /// <summary>
        /// Credits paid for each finished wave, before the theme's credit modifier.
        /// </summary>
        public const int CREDITS_PER_WAVE = 100;

        /// <summary>
        /// Multiplies wave credits and harvester income per theme; easier themes pay more.
        /// </summary>
        public static readonly float[] CREDIT_DIFFICULTY_MODIFIER = new float[] { 1.5f, 1f, 0.75f };

        /// <summary>
        /// Multiplies score per theme; harder themes score more.
        /// </summary>
        public static readonly float[] SCORE_MODIFIERS = new float[] { 1f, 1.5f, 2f };

        /// <summary>
        /// World units in one map cell.
        /// </summary>
        public const float UNIT_SIZE = 4f;

        /// <summary>
        /// Lives at the start of a game; each enemy reaching the exit takes its DamageDealt.
        /// </summary>
        public const int STARTING_LIVES = 20;

        // Enemy size classes by prefab name (death and exit sounds)

        public static readonly string[] SmallEnemyNames = new string[] { "Scout", "Copter", "Jet" };
        public static readonly string[] MediumEnemyNames = new string[] { "Tank", "Disruptor", "StealthDrone" };
        public static readonly string[] LargeEnemyNames = new string[] { "Dreadnought", "FlyingFortress" };

        // PlayerPrefs keys

        public const string FIRST_TIME_KEY = "FirstTime";
        public const string THEME_KEY = "Theme";
        public const string PREFERRED_RESOLUTION_KEY = "PreferredResolution";
        public const string PREFERRED_FULLSCREEN_KEY = "PreferredFullscreen";
        public const string PREFERRED_WATER_KEY = "PreferredWaterQuality";
        public const string PREFERRED_SHADOW_KEY = "PreferredShadowQuality";
        public const string PREFERRED_CLOUD_KEY = "PreferredCloudQuality";
        public const string PREFERRED_VSYNC_KEY = "PreferredVSync";
        public const string PREFERRED_EDGE_SCROLLING = "PreferredEdgeScrolling";
        public const string PREFERRED_MUSIC_VOLUME_KEY = "PreferredMusicVolume";
        public const string PREFERRED_SOUND_VOLUME_KEY = "PreferredSoundVolume";

        /// <summary>
        /// Enemies destroyed by the player across all games (StatManager).
        /// </summary>
        public const string TOTAL_ENEMIES_DESTROYED_KEY = "TotalEnemiesDestroyed";

        /// <summary>
        /// Credits earned from kills across all games (StatManager).
        /// </summary>
        public const string TOTAL_KILL_REWARDS_KEY = "TotalKillRewards";

        /// <summary>
        /// Kill rewards across all games that unlock ACHIEVEMENT_LOTS_OF_CASH.
        /// </summary>
        public const int LOTS_OF_CASH_AMOUNT = 25000;

        // Leaderboards, one per theme

        public const string EASY_LEADERBOARD_NAME = "Easy Highscores";
        public const string MEDIUM_LEADERBOARD_NAME = "Medium Highscores";
        public const string HARD_LEADERBOARD_NAME = "Hard Highscores";

        // Achievement ids

        public const string ACHIEVEMENT_PAY_RESPECTS = "ACH_PAY_RESPECTS";
        public const string ACHIEVEMENT_COMPLETE_A_GAME = "ACH_COMPLETE_A_GAME";
        public const string ACHIEVEMENT_100_ENEMIES = "ACH_100_ENEMIES";
        public const string ACHIEVEMENT_250_ENEMIES = "ACH_250_ENEMIES";
        public const string ACHIEVEMENT_1000_ENEMIES = "ACH_1000_ENEMIES";
        public const string ACHIEVEMENT_ALL_TOWERS = "ACH_ALL_TOWERS";
        public const string ACHIEVEMENT_FULLY_UPGRADED = "ACH_FULLY_UPGRADED";
        public const string ACHIEVEMENT_LOTS_OF_CASH = "ACH_LOTS_OF_CASH";
        public const string ACHIEVEMENT_PRECIOUS_REAL_ESTATE = "ACH_PRECIOUS_REAL_ESTATE";
        public const string ACHIEVEMENT_LVL_10_EASY = "ACH_LVL_10_EASY";
        public const string ACHIEVEMENT_LVL_10_MEDIUM = "ACH_LVL_10_MEDIUM";
        public const string ACHIEVEMENT_LVL_10_HARD = "ACH_LVL_10_HARD";
        public const string ACHIEVEMENT_LVL_25_EASY = "ACH_LVL_25_EASY";
        public const string ACHIEVEMENT_LVL_25_MEDIUM = "ACH_LVL_25_MEDIUM";
        public const string ACHIEVEMENT_LVL_25_HARD = "ACH_LVL_25_HARD";
        public const string ACHIEVEMENT_LVL_50_EASY = "ACH_LVL_50_EASY";
        public const string ACHIEVEMENT_LVL_50_MEDIUM = "ACH_LVL_50_MEDIUM";
        public const string ACHIEVEMENT_LVL_50_HARD = "ACH_LVL_50_HARD";
    }
}
