/*
 * Shows one difficulty's leaderboard fifteen rows per page, plus a separate row for the player's
 * own entry. Choosing a tab sets the difficulty, returns to page 0, sets the title and fetches
 * both the player's result and the page. The page buttons move the page and fetch again. Replies
 * arrive asynchronously, so rows stay hidden behind a loading panel until then, and any reply
 * whose theme differs from the current difficulty is dropped.
 */
using System.Collections.Generic;

namespace IslandDefence
{
    public class LeaderboardPageController : Meldelin.CBGUIComponent
    {
        private const int RESULTS_PER_PAGE = 15;
        private static readonly string TITLE_TEMPLATE = "Leaderboard - {0}";

        public UnityEngine.UI.Button BackButton;

        public TMPro.TextMeshProUGUI Title;
        public UnityEngine.UI.Button EasyTab;
        public UnityEngine.UI.Button MediumTab;
        public UnityEngine.UI.Button HardTab;
        public UnityEngine.UI.Button NextPageButton;
        public UnityEngine.UI.Button PreviousPageButton;
        public LeaderboardRow PlayerRow;
        public LeaderboardRow[] Rows;

        public UnityEngine.GameObject LoadingPanel;
        public UnityEngine.GameObject ErrorMessage;

        private int difficulty;
        private int page;
        /// <summary>
        /// Rank just before this page: page 2 gives 30, so the fetch asks for ranks 31 to 45.
        /// </summary>
        private int pageRankOffset
        {
            get
            {
                return page * RESULTS_PER_PAGE;
            }
        }

        private void Awake()
        {
            InitialiseTabs();
            InitialisePageButtons();
            // Both page buttons stay off until a page has loaded.
            PreviousPageButton.interactable = false;
            NextPageButton.interactable = false;
            ErrorMessage.SetActive(false);
        }

        /// <summary>
        /// Each reopening returns to difficulty 0 and page 0 and fetches everything again.
        /// </summary>
        public void OnReopened()
        {
            ErrorMessage.SetActive(false);
            SetDifficulty(0);
        }

        public void BindBackButtonEvent(UnityEngine.Events.UnityAction callback)
        {
            // Clearing first makes a second binding replace the back action instead of adding to
            // it.
            BackButton.onClick.RemoveAllListeners();
            BackButton.onClick.AddListener(callback);
        }

        private void InitialiseTabs()
        {
            EasyTab.interactable = false;
            MediumTab.interactable = true;
            HardTab.interactable = true;
            EasyTab.onClick.AddListener(() => { SetDifficulty(0); });
            MediumTab.onClick.AddListener(() => { SetDifficulty(1); });
            HardTab.onClick.AddListener(() => { SetDifficulty(2); });
        }

        private void InitialisePageButtons()
        {
            // The clamp keeps page within 0..1000000, so it never goes below 0.
            NextPageButton.onClick.AddListener(() => { page++; page = UnityEngine.Mathf.Clamp(page, 0, 1000000); UpdateTable(); });
            PreviousPageButton.onClick.AddListener(() => { page--; page = UnityEngine.Mathf.Clamp(page, 0, 1000000); UpdateTable(); });
        }

        private void HideAllRows()
        {
            foreach (LeaderboardRow row in Rows)
            {
                row.gameObject.SetActive(false);
            }
        }

        private void SetDifficulty(int difficulty)
        {
            this.difficulty = difficulty;
            page = 0;
            // A difficulty outside 0..2 leaves the title unchanged.
            switch (difficulty)
            {
                case 0:
                    Title.text = string.Format(TITLE_TEMPLATE, Constants.THEME_DIFFICULTY_NAMES[0]);
                    break;
                case 1:
                    Title.text = string.Format(TITLE_TEMPLATE, Constants.THEME_DIFFICULTY_NAMES[1]);
                    break;
                case 2:
                    Title.text = string.Format(TITLE_TEMPLATE, Constants.THEME_DIFFICULTY_NAMES[2]);
                    break;
            }
            // The current tab's button is disabled and the other two are enabled.
            EasyTab.interactable = difficulty != 0;
            MediumTab.interactable = difficulty != 1;
            HardTab.interactable = difficulty != 2;

            ErrorMessage.SetActive(false);

            UpdatePlayersResults();
            UpdateTable();
        }

        private void UpdatePlayersResults()
        {
            PlayerRow.gameObject.SetActive(false);
            LeaderboardManager.FetchOwnResults(difficulty, (bool success, List<LeaderboardResult> results, int theme) =>
            {
                // A reply for a tab left before it arrived is dropped.
                if (theme != difficulty)
                {
                    return;
                }
                // A failed request, a null list or an empty list still shows the player's row,
                // filled with placeholders.
                if (!success || results == null || results.Count == 0)
                {
                    PlayerRow.UpdateWithDetails(null);
                }
                else
                {
                    // Only the first returned result is shown.
                    PlayerRow.UpdateWithDetails(results[0]);
                }
                PlayerRow.gameObject.SetActive(true);
            });
        }

        private void UpdateTable()
        {
            HideAllRows();
            PreviousPageButton.interactable = false;
            NextPageButton.interactable = false;
            LoadingPanel.SetActive(true);
            LeaderboardManager.FetchResults(difficulty, (bool success, List<LeaderboardResult> results, int theme) =>
            {
                // A reply for a tab left before it arrived is dropped; the new tab's reply fills the rows.
                if (theme != difficulty)
                {
                    return;
                }
                LoadingPanel.SetActive(false);
                // On failure the error message shows, and the rows and page buttons stay off.
                if (!success)
                {
                    UnityEngine.Debug.LogError("Could not get leaderboard entries.");
                    ErrorMessage.SetActive(true);
                    LoadingPanel.SetActive(false);
                    return;
                }
                // Rows needs at least as many entries as the reply has results; on a short page
                // the rows left over stay hidden.
                for (int i = 0; i < results.Count; i++)
                {
                    Rows[i].UpdateWithDetails(results[i]);
                    Rows[i].gameObject.SetActive(true);
                }
                // Previous is enabled from page 1 on; Next is enabled only when the reply filled
                // all 15 rows.
                PreviousPageButton.interactable = pageRankOffset > 0;
                NextPageButton.interactable = results.Count == RESULTS_PER_PAGE;
            }, pageRankOffset + 1, pageRankOffset + RESULTS_PER_PAGE);
        }
    }
}
