using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace IslandDefence.Tests
{
    /// <summary>
    /// Each in-process test starts from an empty scene, a fresh data folder and zeroed log counters.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected readonly string DataDir;

        protected SceneTest()
        {
            DataDir = Path.Combine(Path.GetTempPath(), "id-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            PlayerPrefs.Reload();
            Host.ResetScene();
            DropDestroyedSubscribers();
            // Each test draws the same numbers whatever ran before it: birds, made once a process,
            // are made again for the new scene as in a fresh start.
            UnityEngine.Random.InitState(1);
            typeof(DetailGenerator).GetField("generatedBirds", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Debug.ErrorCount = Debug.ExceptionCount = Debug.WarningCount = 0;
        }

        /// <summary>
        /// A new scene starts without the subscriptions of the last scene's objects, even those kept
        /// past their owner's end (static owners stay).
        /// </summary>
        private static void DropDestroyedSubscribers()
        {
            var all = (System.Collections.IDictionary)typeof(Meldelin.EventSystem)
                .GetField("subscriptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (System.Collections.IList list in all.Values)
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    object owner = list[i].GetType().GetField("Owner").GetValue(list[i]);
                    if (owner is UnityEngine.Object o && o == null)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
        }

        public void Dispose()
        {
            Host.ResetScene();
        }

        protected static void Frames(int count, float dt = 1f / 30f)
        {
            for (int i = 0; i < count; i++)
            {
                Host.Step(dt);
            }
        }

        /// <summary>Sets a static property with a non-public setter, as the game itself would.</summary>
        protected static void SetStatic(Type type, string property, object value)
        {
            type.GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, value);
        }

        /// <summary>PlayerSettings.OnGameLoaded, after dropping an earlier load's subscriptions.</summary>
        protected static void LoadSettings()
        {
            // The water setting rebuilds the sea under World, as the scene has it.
            new GameObject("World");
            DropSettingsSubscriptions();
            PlayerSettings.OnGameLoaded();
        }

        private static void DropSettingsSubscriptions()
        {
            FieldInfo singleton = typeof(PlayerSettings).GetField("Singleton", BindingFlags.NonPublic | BindingFlags.Static);
            if (singleton.GetValue(null) is UnityEngine.Object previous)
            {
                UnityEngine.Object.DestroyImmediate(previous);
            }
        }

        /// <summary>The start's scene, started, with the map of the given code.</summary>
        protected static void BuildScene(int mapCode)
        {
            DropSettingsSubscriptions();
            Play.SceneBuilder.Build();
            Frames(1);
            MapGenerator.Seed = mapCode;
            Frames(1);
        }

        protected static void Click(string path)
        {
            int split = path.IndexOf('/');
            GameObject.Find(path.Substring(0, split)).transform.Find(path.Substring(split + 1))
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Frames(1);
        }
    }
}
