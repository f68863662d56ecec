namespace IslandDefence
{
    /// <summary>
    /// Published to unlock an achievement; the name is one of the Constants.ACHIEVEMENT_ ids.
    /// </summary>
    public class UnlockAchievementEvent : Meldelin.Event
    {
        public UnlockAchievementEvent(string achievementName)
        {
            AchievementName = achievementName;
        }

        public string AchievementName { get; protected set; }
    }
}
