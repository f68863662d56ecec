/*
 * Fills one leaderboard row from a LeaderboardResult with its rank, Steam display name, seed and
 * score. When the result is null, it shows dashes and the local user's name instead. The copy
 * button puts the shown seed into MapGenerator.Seed.
 */
using System;

namespace IslandDefence
{
    public class LeaderboardRow : Meldelin.CBGUIComponent
    {
        private static readonly string NULL_STRING = "-";

        public UnityEngine.UI.Image NumberOneIcon;
        public TMPro.TextMeshProUGUI Rank;
        public TMPro.TextMeshProUGUI Name;
        public TMPro.TextMeshProUGUI Seed;
        public TMPro.TextMeshProUGUI Score;
        public UnityEngine.UI.Button CopyButton;

        private void Start()
        {
            CopyButton.onClick.AddListener(CopySeed);
        }

        public void UpdateWithDetails(LeaderboardResult result)
        {
            if (result == null)
            {
                // The number-one icon is checked before use, so a row may leave it unassigned.
                if (NumberOneIcon != null)
                {
                    NumberOneIcon.enabled = false;
                }
                Rank.text = NULL_STRING;
                try
                {
                    // With no result the row names the local Steam user; if either Steam call
                    // throws, it shows a dash.
                    Name.text = Steamworks.SteamFriends.GetFriendPersonaName(Steamworks.SteamUser.GetSteamID());
                }
                catch (Exception)
                {
                    Name.text = NULL_STRING;
                }
                Seed.text = NULL_STRING;
                Score.text = NULL_STRING;
                // Disabled because the seed label now holds a dash, which int.Parse in CopySeed
                // cannot read.
                CopyButton.interactable = false;
            }
            else
            {
                if (NumberOneIcon != null)
                {
                    NumberOneIcon.enabled = result.Rank == 1;
                }
                Rank.text = result.Rank.ToString();
                Name.text = Steamworks.SteamFriends.GetFriendPersonaName(result.UserId);
                Seed.text = result.Seed.ToString();
                Score.text = result.Score.ToString();
                CopyButton.interactable = true;
            }
        }

        private void CopySeed()
        {
            // Reads the seed back from the label, so it depends on the number written there by
            // UpdateWithDetails.
            MapGenerator.Seed = int.Parse(Seed.text);
        }
    }
}
