/*
 * Uploads scores to, and downloads entries from, three Steam leaderboards, one per theme index 0
 * to 2. Update waits until Steam is ready, then issues one find request per board. Each find
 * callback stores its board's handle and fetches the local user's own entry, which raises the
 * cached PlayerSettings.HighScores value for that theme. Scores go up on UpdateHighScoreEvent, and
 * the static fetch methods answer through FetchResultsCallback only after Steam dispatches the
 * call result. The handles and the initialised flag are static and shared by every instance.
 */
using Meldelin;
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

namespace IslandDefence
{
	public class LeaderboardManager : LANBEVIAGameObject
	{
		private static readonly int MAX_ENTRIES_TO_RETRIEVE = 100;
		/// <summary>
		/// Used as the detail count for every downloaded entry; indexes 0 and 1 become
		/// LeaderboardResult's wave and seed, in the same order OnHighScoreUpdate uploads them.
		/// </summary>
		private static readonly int ADDITIONAL_DETAIL_COUNT = 2; // Wave reached and map seed

		/// <summary>
		/// Turns true as soon as the three find requests are issued, not when they complete, so a
		/// handle stays unset until its own callback runs.
		/// </summary>
		private static bool leaderboardsInitialised = false;
		private static SteamLeaderboard_t easyLeaderboardHandle;
		private static SteamLeaderboard_t mediumLeaderboardHandle;
		private static SteamLeaderboard_t hardLeaderboardHandle;

		/// <summary>
		/// forTheme echoes the theme that was requested, so one callback can serve several boards;
		/// results is null whenever success is false.
		/// </summary>
		public delegate void FetchResultsCallback(bool success, List<LeaderboardResult> results, int forTheme);

		private void Awake()
		{
			EventSystem.Subscribe<UpdateHighScoreEvent>(OnHighScoreUpdate, this);
		}

		private void Update()
		{
			// Checked every frame until Steam is ready; after one pass the static flag stops later
			// frames, and any other instance, from searching again.
			if (SteamManager.Initialized == false || leaderboardsInitialised)
			{
				return;
			}

			// Get all the leaderboard handles at the start and cache (our info won't update if changed at runtime so only do it once here)
			SteamAPICall_t easyLeaderboardLoad = SteamUserStats.FindLeaderboard(Constants.EASY_LEADERBOARD_NAME);
			SteamAPICall_t mediumLeaderboardLoad = SteamUserStats.FindLeaderboard(Constants.MEDIUM_LEADERBOARD_NAME);
			SteamAPICall_t hardLeaderboardLoad = SteamUserStats.FindLeaderboard(Constants.HARD_LEADERBOARD_NAME);

			CallResult<LeaderboardFindResult_t> easyFindResultHandler = new CallResult<LeaderboardFindResult_t>();
			// On success the handle is stored and the user's own entry is fetched with an empty
			// callback, only so HighScores for that theme is seeded from the server.
			easyFindResultHandler.Set(easyLeaderboardLoad, (result, failed) =>
			{
				if (failed)
				{
					Debug.LogError("Could not find easy leaderboard");
					return;
				}

				easyLeaderboardHandle = result.m_hSteamLeaderboard;
				FetchOwnResults(0, (s, r, t) => { });
			});

			CallResult<LeaderboardFindResult_t> mediumFindResultHandler = new CallResult<LeaderboardFindResult_t>();
			mediumFindResultHandler.Set(mediumLeaderboardLoad, (result, failed) =>
			{
				if (failed)
				{
					Debug.LogError("Could not find medium leaderboard");
					return;
				}

				mediumLeaderboardHandle = result.m_hSteamLeaderboard;
				FetchOwnResults(1, (s, r, t) => { });
			});

			CallResult<LeaderboardFindResult_t> hardFindResultHandler = new CallResult<LeaderboardFindResult_t>();
			hardFindResultHandler.Set(hardLeaderboardLoad, (result, failed) =>
			{
				if (failed)
				{
					Debug.LogError("Could not find hard leaderboard");
					return;
				}

				hardLeaderboardHandle = result.m_hSteamLeaderboard;
				FetchOwnResults(2, (s, r, t) => { });
			});

			leaderboardsInitialised = true;
		}

		private void OnHighScoreUpdate(UpdateHighScoreEvent e)
		{
			if (!SteamManager.Initialized || !leaderboardsInitialised)
			{
				return;
			}

			// The board follows the current theme setting, not anything carried in the event.
			SteamLeaderboard_t leaderboard = GetLeaderboardForTheme(PlayerSettings.CurrentTheme);

			int[] highScoreDetails = new int[] { e.WaveReached, MapGenerator.Seed };
			// KeepBest lets Steam keep the stored score when the new one is lower; the detail
			// array goes up alongside it as wave, then seed.
			SteamAPICall_t scoreUploadLoad = SteamUserStats.UploadLeaderboardScore(leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, e.Score, highScoreDetails, highScoreDetails.Length);

			CallResult<LeaderboardScoreUploaded_t> scoreUploadHandler = new CallResult<LeaderboardScoreUploaded_t>();
			scoreUploadHandler.Set(scoreUploadLoad, (res, ioFailure) =>
			{
				if (res.m_bSuccess != 1)
				{
					Debug.LogError("Score upload failed");
					return;
				}

				// The cache keeps the larger value, e.g. a cached 900 and an uploaded 750 leaves
				// 900.
				PlayerSettings.HighScores[PlayerSettings.CurrentTheme] = Mathf.Max(res.m_nScore, PlayerSettings.HighScores[PlayerSettings.CurrentTheme]);
			});
		}

		public static void FetchOwnResults(int theme, FetchResultsCallback callback)
		{
			if (!SteamManager.Initialized || !leaderboardsInitialised)
			{
				callback(false, null, theme);
				return;
			}

			SteamLeaderboard_t leaderboard = GetLeaderboardForTheme(theme);
			// Only the local user is requested, so the result holds at most one entry, or none if
			// they have no score on this board.
			SteamAPICall_t scoreResultLoad = SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboard, new CSteamID[] { SteamUser.GetSteamID() }, 1);

			CallResult<LeaderboardScoresDownloaded_t> scoreResultHandler = new CallResult<LeaderboardScoresDownloaded_t>();
			scoreResultHandler.Set(scoreResultLoad, (scoreResult, ioFailure) =>
			{
				// A download that failed is reported as a failure, not as an empty list.
				if (ioFailure)
				{
					callback(false, null, theme);
					return;
				}

				List<LeaderboardResult> results = new List<LeaderboardResult>();

				// One buffer is reused for every entry; its values are copied into each
				// LeaderboardResult before the next read overwrites them.
				int[] additionalDetails = new int[ADDITIONAL_DETAIL_COUNT];
				LeaderboardEntry_t entry;
				for (int i = 0; i < scoreResult.m_cEntryCount; ++i)
				{
					// A single unreadable entry fails the whole fetch, and entries already
					// gathered are dropped.
					if (!SteamUserStats.GetDownloadedLeaderboardEntry(scoreResult.m_hSteamLeaderboardEntries, i, out entry, additionalDetails, ADDITIONAL_DETAIL_COUNT))
					{
						callback(false, null, theme);
						return;
					}

					PlayerSettings.HighScores[theme] = Mathf.Max(entry.m_nScore, PlayerSettings.HighScores[theme]);

					results.Add(new LeaderboardResult(entry.m_nGlobalRank, entry.m_steamIDUser, entry.m_nScore, additionalDetails[0], additionalDetails[1]));
				}

				callback(true, results, theme);
			});
		}

		public static void FetchResults(int theme, FetchResultsCallback callback, int start, int end)
		{
			if (!SteamManager.Initialized || !leaderboardsInitialised)
			{
				callback(false, null, theme);
				return;
			}

			SteamLeaderboard_t leaderboard = GetLeaderboardForTheme(theme);
			// A global request where start and end are rank positions, e.g. 1 and 10 asks for the
			// top ten; unlike FetchOwnResults, these rows never touch HighScores.
			SteamAPICall_t scoreResultLoad = SteamUserStats.DownloadLeaderboardEntries(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, end);

			CallResult<LeaderboardScoresDownloaded_t> scoreResultHandler = new CallResult<LeaderboardScoresDownloaded_t>();
			scoreResultHandler.Set(scoreResultLoad, (scoreResult, ioFailure) =>
			{
				// A download that failed is reported as a failure, not as an empty list.
				if (ioFailure)
				{
					callback(false, null, theme);
					return;
				}

				List<LeaderboardResult> results = new List<LeaderboardResult>();

				int[] additionalDetails = new int[ADDITIONAL_DETAIL_COUNT];
				LeaderboardEntry_t entry;
				for (int i = 0; i < scoreResult.m_cEntryCount; ++i)
				{
					if (!SteamUserStats.GetDownloadedLeaderboardEntry(scoreResult.m_hSteamLeaderboardEntries, i, out entry, additionalDetails, ADDITIONAL_DETAIL_COUNT))
					{
						callback(false, null, theme);
						return;
					}

					results.Add(new LeaderboardResult(entry.m_nGlobalRank, entry.m_steamIDUser, entry.m_nScore, additionalDetails[0], additionalDetails[1]));
				}

				callback(true, results, theme);
			});
		}

		private static SteamLeaderboard_t GetLeaderboardForTheme(int theme)
		{
			// Any theme other than 1 or 2 falls through to the easy board, because that is the
			// starting value.
			SteamLeaderboard_t leaderboard = easyLeaderboardHandle;
			switch (theme)
			{
				case 0:
					leaderboard = easyLeaderboardHandle;
					break;
				case 1:
					leaderboard = mediumLeaderboardHandle;
					break;
				case 2:
					leaderboard = hardLeaderboardHandle;
					break;
			}

			return leaderboard;
		}
	}
}
