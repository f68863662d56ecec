// Stand-in for the Steam client and its servers (Steamworks.NET package): the JSON store steam.json under the data
// folder (GAME_DATA_DIR), the queue of asynchronous call results, and the host hooks (SteamHost) for the start and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Steamworks
{
    /// <summary>
    /// The whole store, as written to steam.json:
    /// {"user":{"id":76561190000000001,"name":"Player"},
    ///  "leaderboards":{"Name":[{"id":..,"name":"..","score":..,"details":[..]}]},
    ///  "achievements":["ID", ...]}
    /// </summary>
    internal sealed class SteamStoreData
    {
        public SteamStoreUser user;
        public Dictionary<string, List<SteamStoreEntry>> leaderboards;
        public List<string> achievements;
    }

    internal sealed class SteamStoreUser
    {
        public ulong id;
        public string name;
    }

    internal sealed class SteamStoreEntry
    {
        public ulong id;
        public string name;
        public int score;
        public int[] details;
    }

    /// <summary>The client: whether it runs, the loaded store, handles, and call results waiting for RunCallbacks.</summary>
    internal static class SteamClient
    {
        public const ulong DefaultUserId = 76561190000000001UL;
        public const string DefaultUserName = "Player";

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = true,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            NumberHandling = JsonNumberHandling.AllowReadingFromString
        };

        private static bool running;
        private static SteamStoreData store;
        private static ulong nextCall = 1;
        private static ulong nextDownload = 1;
        private static readonly List<string> boardNames = new List<string>();
        private static readonly Dictionary<ulong, (object result, bool failed)> results = new Dictionary<ulong, (object, bool)>();
        private static readonly Dictionary<ulong, List<LeaderboardRow>> downloads = new Dictionary<ulong, List<LeaderboardRow>>();
        private static readonly List<(ulong call, Action<ulong, object, bool> dispatch)> waiting = new List<(ulong, Action<ulong, object, bool>)>();
        private static readonly Dictionary<Type, List<Action<object>>> listeners = new Dictionary<Type, List<Action<object>>>();

        public static bool Running
        {
            get { return running; }
        }

        public static string StorePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "steam.json"); }
        }

        public static bool Start()
        {
            if (running)
            {
                return true;
            }

            try
            {
                store = Load();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Steam stand-in: cannot read " + StorePath + ": " + e.Message);
                return false;
            }

            running = true;
            return true;
        }

        public static void Stop()
        {
            if (!running)
            {
                return;
            }

            Save();
            running = false;
            waiting.Clear();
            results.Clear();
        }

        /// <summary>The store of a running client; throws as Steamworks.NET does when the API is not initialised.</summary>
        public static SteamStoreData Store()
        {
            if (!running)
            {
                throw new InvalidOperationException("Steamworks is not initialized.");
            }
            return store;
        }

        private static SteamStoreData Load()
        {
            string path = StorePath;
            SteamStoreData data = File.Exists(path)
                ? JsonSerializer.Deserialize<SteamStoreData>(File.ReadAllText(path), options)
                : null;
            bool write = data == null;
            data = data ?? new SteamStoreData();
            data.user = data.user ?? new SteamStoreUser();
            if (data.user.id == 0)
            {
                data.user.id = DefaultUserId;
            }
            data.user.name = data.user.name ?? DefaultUserName;
            data.leaderboards = data.leaderboards ?? new Dictionary<string, List<SteamStoreEntry>>();
            foreach (string name in data.leaderboards.Keys.ToArray())
            {
                List<SteamStoreEntry> board = (data.leaderboards[name] ?? new List<SteamStoreEntry>()).Where(e => e != null).ToList();
                foreach (SteamStoreEntry entry in board)
                {
                    entry.details = entry.details ?? new int[0];
                }
                Sort(board);
                data.leaderboards[name] = board;
            }
            data.achievements = data.achievements ?? new List<string>();

            if (write)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(data, options));
            }
            return data;
        }

        public static void Save()
        {
            if (store != null)
            {
                File.WriteAllText(StorePath, JsonSerializer.Serialize(store, options));
            }
        }

        /// <summary>Best score first; equal scores keep their order (the earlier entry ranks higher).</summary>
        public static void Sort(List<SteamStoreEntry> board)
        {
            List<SteamStoreEntry> sorted = board.OrderByDescending(e => e.score).ToList();
            board.Clear();
            board.AddRange(sorted);
        }

        public static ulong LeaderboardHandle(string name)
        {
            int index = boardNames.IndexOf(name);
            if (index < 0)
            {
                boardNames.Add(name);
                index = boardNames.Count - 1;
            }
            return (ulong)index + 1;
        }

        public static List<SteamStoreEntry> Board(SteamLeaderboard_t handle)
        {
            ulong h = handle.m_SteamLeaderboard;
            if (h == 0 || h > (ulong)boardNames.Count)
            {
                return null;
            }

            string name = boardNames[(int)h - 1];
            if (!store.leaderboards.TryGetValue(name, out List<SteamStoreEntry> board))
            {
                store.leaderboards[name] = board = new List<SteamStoreEntry>();
            }
            return board;
        }

        public static List<LeaderboardRow> Download(SteamLeaderboardEntries_t handle)
        {
            downloads.TryGetValue(handle.m_SteamLeaderboardEntries, out List<LeaderboardRow> rows);
            return rows;
        }

        /// <summary>A call that has completed: its result waits for the next RunCallbacks.</summary>
        public static SteamAPICall_t Complete(object result, bool failed)
        {
            // Every call completes at once with its final result, whereas with the Steamworks.NET
            // package the result comes back from the Steam servers later; here a CallResult set
            // for the call gets it at the first RunCallbacks after Set.
            ulong call = nextCall++;
            results[call] = (result, failed);
            return new SteamAPICall_t(call);
        }

        public static SteamAPICall_t CompleteDownload(List<LeaderboardRow> rows, bool failed)
        {
            ulong handle = nextDownload++;
            downloads[handle] = rows;
            LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
            result.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
            result.m_cEntryCount = rows.Count;
            return Complete(result, failed);
        }

        public static void Await(ulong call, Action<ulong, object, bool> dispatch)
        {
            if (call != 0)
            {
                waiting.Add((call, dispatch));
            }
        }

        /// <summary>Hands each waiting CallResult its call's result; calls made meanwhile wait for the next run.</summary>
        public static void RunCallbacks()
        {
            if (!running)
            {
                return;
            }

            var ready = waiting.Where(w => results.ContainsKey(w.call)).ToList();
            foreach (var w in ready)
            {
                waiting.Remove(w);
            }

            foreach (var w in ready)
            {
                if (!results.TryGetValue(w.call, out var done))
                {
                    continue;
                }
                results.Remove(w.call);
                try
                {
                    w.dispatch(w.call, done.result, done.failed);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        public static void Listen(Type type, Action<object> handler)
        {
            if (!listeners.TryGetValue(type, out List<Action<object>> list))
            {
                listeners[type] = list = new List<Action<object>>();
            }
            list.Add(handler);
        }

        /// <summary>
        /// Handlers run at once, inside Raise, whereas Steamworks.NET hands broadcast callbacks to
        /// their Callback objects only during SteamAPI.RunCallbacks; while the client is stopped
        /// the event is dropped.
        /// </summary>
        public static void Raise(Type type, object param)
        {
            if (!running || !listeners.TryGetValue(type, out List<Action<object>> list))
            {
                return;
            }

            foreach (Action<object> handler in list.ToArray())
            {
                try
                {
                    handler(param);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>Host hooks of the Steam stand-in, used only by the start program and tests.</summary>
    public static class SteamHost
    {
        /// <summary>The overlay opens: raises GameOverlayActivated_t at once on every Callback created for it.</summary>
        public static void RaiseOverlay()
        {
            SteamClient.Raise(typeof(GameOverlayActivated_t), new GameOverlayActivated_t());
        }
    }
}
