// Stand-in for the Steamworks.NET package (namespace Steamworks): the Steam client and its servers, kept in a JSON
// store (see SteamStore.cs). Only the API the scripts call: SteamAPI, SteamUser, SteamFriends, SteamUserStats,
// CallResult, Callback, and the handles, structs and enums they name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public bool Equals(CSteamID other)
        {
            return m_SteamID == other.m_SteamID;
        }

        public override bool Equals(object other)
        {
            return other is CSteamID id && Equals(id);
        }

        public override int GetHashCode()
        {
            return m_SteamID.GetHashCode();
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    /// <summary>Handle of an asynchronous call; 0 is the invalid call.</summary>
    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }
    }

    /// <summary>Handle of a leaderboard; 0 is no leaderboard.</summary>
    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;

        public SteamLeaderboard_t(ulong value)
        {
            m_SteamLeaderboard = value;
        }
    }

    /// <summary>Handle of a downloaded set of leaderboard entries.</summary>
    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;

        public SteamLeaderboardEntries_t(ulong value)
        {
            m_SteamLeaderboardEntries = value;
        }
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
    }

    public struct LeaderboardScoreUploaded_t
    {
        /// <summary>1 when the call reached the leaderboard (whether or not the score changed it).</summary>
        public byte m_bSuccess;
        /// <summary>The score that was sent.</summary>
        public int m_nScore;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        /// <summary>1-based place on the leaderboard (scores descending).</summary>
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public struct GameOverlayActivated_t
    {
    }

    /// <summary>
    /// The result of one asynchronous call. Set registers the handler; it runs on the next SteamAPI.RunCallbacks
    /// (the calls complete at once, their results are queued). Setting again drops the previous call.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate handler;
        private ulong call;

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func)
        {
            handler = func;
            call = hAPICall.m_SteamAPICall;
            SteamClient.Await(call, Dispatch);
        }

        private void Dispatch(ulong doneCall, object result, bool failed)
        {
            if (doneCall != call || handler == null)
            {
                return;
            }

            call = 0;
            if (result is T typed)
            {
                handler(typed, failed);
            }
            else
            {
                handler(default(T), true);
            }
        }
    }

    /// <summary>A handler for a broadcast callback (here only GameOverlayActivated_t, raised by SteamHost).</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate handler;

        private Callback(DispatchDelegate func)
        {
            handler = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            SteamClient.Listen(typeof(T), param => callback.handler?.Invoke((T)param));
            return callback;
        }
    }

    public static class SteamAPI
    {
        /// <summary>Starts the client: reads the store (creating it with the default user when missing).</summary>
        public static bool Init()
        {
            return SteamClient.Start();
        }

        /// <summary>Delivers the queued call results to their CallResults.</summary>
        public static void RunCallbacks()
        {
            SteamClient.RunCallbacks();
        }

        /// <summary>Stops the client; stats set since the last StoreStats are written first.</summary>
        public static void Shutdown()
        {
            SteamClient.Stop();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamClient.Store().user.id);
        }
    }

    public static class SteamFriends
    {
        /// <summary>The local user's persona name, else the name kept with that user's leaderboard entries.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamStoreData store = SteamClient.Store();
            if (steamIDFriend.m_SteamID == store.user.id)
            {
                return store.user.name ?? string.Empty;
            }

            foreach (List<SteamStoreEntry> board in store.leaderboards.Values)
            {
                foreach (SteamStoreEntry entry in board)
                {
                    if (entry.id == steamIDFriend.m_SteamID && !string.IsNullOrEmpty(entry.name))
                    {
                        return entry.name;
                    }
                }
            }

            return "[unknown]";
        }
    }

    public static class SteamUserStats
    {
        /// <summary>Marks the achievement as unlocked; StoreStats writes it to the store.</summary>
        public static bool SetAchievement(string pchName)
        {
            SteamStoreData store = SteamClient.Store();
            if (string.IsNullOrEmpty(pchName))
            {
                return false;
            }

            if (!store.achievements.Contains(pchName))
            {
                store.achievements.Add(pchName);
            }
            return true;
        }

        public static bool StoreStats()
        {
            SteamClient.Store();
            SteamClient.Save();
            return true;
        }

        /// <summary>Any name is found: a new name starts an empty leaderboard.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            SteamStoreData store = SteamClient.Store();
            if (pchLeaderboardName == null)
            {
                return SteamClient.Complete(new LeaderboardFindResult_t(), true);
            }

            if (!store.leaderboards.ContainsKey(pchLeaderboardName))
            {
                store.leaderboards[pchLeaderboardName] = new List<SteamStoreEntry>();
                SteamClient.Save();
            }

            LeaderboardFindResult_t result = new LeaderboardFindResult_t();
            result.m_hSteamLeaderboard = new SteamLeaderboard_t(SteamClient.LeaderboardHandle(pchLeaderboardName));
            return SteamClient.Complete(result, false);
        }

        /// <summary>KeepBest: the user's entry (and its details) is replaced only by a higher score.</summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            SteamStoreData store = SteamClient.Store();
            LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
            result.m_nScore = nScore;

            List<SteamStoreEntry> board = SteamClient.Board(hSteamLeaderboard);
            if (board == null)
            {
                return SteamClient.Complete(result, true);
            }

            int count = pScoreDetails == null ? 0 : Math.Max(0, Math.Min(cScoreDetailsCount, pScoreDetails.Length));
            int[] details = pScoreDetails == null ? new int[0] : pScoreDetails.Take(count).ToArray();
            SteamStoreEntry own = board.FirstOrDefault(e => e.id == store.user.id);
            if (own == null)
            {
                board.Add(new SteamStoreEntry { id = store.user.id, name = store.user.name, score = nScore, details = details });
            }
            else if (nScore > own.score)
            {
                own.score = nScore;
                own.name = store.user.name;
                own.details = details;
            }

            SteamClient.Sort(board);
            SteamClient.Save();
            result.m_bSuccess = 1;
            return SteamClient.Complete(result, false);
        }

        /// <summary>Entries with global ranks nRangeStart..nRangeEnd (1-based, inclusive).</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            SteamClient.Store();
            List<SteamStoreEntry> board = SteamClient.Board(hSteamLeaderboard);
            List<LeaderboardRow> rows = new List<LeaderboardRow>();
            if (board != null)
            {
                int first = Math.Max(1, nRangeStart);
                int last = Math.Min(board.Count, nRangeEnd);
                for (int rank = first; rank <= last; rank++)
                {
                    rows.Add(new LeaderboardRow(board[rank - 1], rank));
                }
            }
            return SteamClient.CompleteDownload(rows, board == null);
        }

        /// <summary>The entries of the given users that exist, with their global ranks, best first.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntriesForUsers(SteamLeaderboard_t hSteamLeaderboard, CSteamID[] prgUsers, int cUsers)
        {
            SteamClient.Store();
            List<SteamStoreEntry> board = SteamClient.Board(hSteamLeaderboard);
            List<LeaderboardRow> rows = new List<LeaderboardRow>();
            if (board != null && prgUsers != null)
            {
                HashSet<ulong> wanted = new HashSet<ulong>(prgUsers.Take(Math.Max(0, cUsers)).Select(u => u.m_SteamID));
                for (int i = 0; i < board.Count; i++)
                {
                    if (wanted.Remove(board[i].id))
                    {
                        rows.Add(new LeaderboardRow(board[i], i + 1));
                    }
                }
            }
            return SteamClient.CompleteDownload(rows, board == null);
        }

        /// <summary>
        /// Reads entry index of a download. Copies up to cDetailsMax details into pDetails (the rest of those
        /// cDetailsMax slots are zeroed). False for an unknown download or an index out of range.
        /// </summary>
        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            SteamClient.Store();
            pLeaderboardEntry = new LeaderboardEntry_t();
            List<LeaderboardRow> rows = SteamClient.Download(hSteamLeaderboardEntries);
            if (rows == null || index < 0 || index >= rows.Count)
            {
                return false;
            }

            LeaderboardRow row = rows[index];
            pLeaderboardEntry.m_steamIDUser = new CSteamID(row.Id);
            pLeaderboardEntry.m_nGlobalRank = row.Rank;
            pLeaderboardEntry.m_nScore = row.Score;
            if (pDetails != null)
            {
                int max = Math.Min(cDetailsMax, pDetails.Length);
                for (int i = 0; i < max; i++)
                {
                    pDetails[i] = i < row.Details.Length ? row.Details[i] : 0;
                }
            }
            return true;
        }
    }

    /// <summary>One downloaded entry: a copy taken when the download was made.</summary>
    internal sealed class LeaderboardRow
    {
        public readonly ulong Id;
        public readonly int Rank;
        public readonly int Score;
        public readonly int[] Details;

        public LeaderboardRow(SteamStoreEntry entry, int rank)
        {
            Id = entry.id;
            Rank = rank;
            Score = entry.score;
            Details = entry.details == null ? new int[0] : (int[])entry.details.Clone();
        }
    }
}
