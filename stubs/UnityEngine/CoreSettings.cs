// Stand-in for the Unity engine's Time, Input, Screen, QualitySettings, PlayerPrefs, Application, Debug,
// UnityException, KeyCode and inspector attributes. Input, Screen and Debug's output are driven by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            // deltaTime is not capped here. Unity limits it by Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            unscaledTime += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            timeScale = 1f;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only these five keys exist, and the arrow keys' numbers differ from Unity's KeyCode
        /// values.
        /// </summary>
        None,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow
    }

    /// <summary>Buttons, keys and axes by name, set by the host; a press lasts one frame.</summary>
    public static class Input
    {
        private static readonly HashSet<string> held = new HashSet<string>();
        private static readonly HashSet<string> down = new HashSet<string>();
        private static readonly HashSet<string> pressedOnce = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host hook: the button (or key name) is down for the next frame only.</summary>
        public static void Press(string name)
        {
            Hold(name);
            pressedOnce.Add(name);
        }

        public static void Hold(string name)
        {
            if (held.Add(name))
            {
                down.Add(name);
            }
        }

        public static void Release(string name)
        {
            held.Remove(name);
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        internal static void EndFrame()
        {
            down.Clear();
            foreach (string name in pressedOnce)
            {
                held.Remove(name);
            }
            pressedOnce.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            pressedOnce.Clear();
            axes.Clear();
        }

        public static bool GetButton(string name)
        {
            // A button or key that was never set just reads false, and GetAxis gives 0 or the set
            // value without smoothing. Unity throws an ArgumentException for a button or axis name
            // not defined in its input settings.
            return held.Contains(name);
        }

        public static bool GetButtonDown(string name)
        {
            return down.Contains(name);
        }

        public static float GetAxis(string name)
        {
            return axes.TryGetValue(name, out float value) ? value : 0f;
        }

        public static float GetAxisRaw(string name)
        {
            float value = GetAxis(name);
            return value > 0 ? 1f : value < 0 ? -1f : 0f;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key.ToString());
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed list whatever the display. Unity reports the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions = new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        public static Resolution currentResolution = resolutions[2];
        public static bool fullScreen = true;

        public static int width
        {
            // Width and height follow currentResolution, which SetResolution overwrites. In Unity
            // these are the window's size, and currentResolution stays the display's mode.
            get { return currentResolution.width; }
        }

        public static int height
        {
            get { return currentResolution.height; }
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
            fullScreen = fullscreen;
        }
    }

    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All
    }

    public enum ShadowResolution
    {
        Low,
        Medium,
        High,
        VeryHigh
    }

    public static class QualitySettings
    {
        public static ShadowQuality shadows = ShadowQuality.All;
        public static ShadowResolution shadowResolution = ShadowResolution.High;
        public static float shadowDistance = 150f;
        public static int vSyncCount = 1;
    }

    public static class Application
    {
        public static bool isEditor
        {
            // Always false here, unlike Unity, where it is true when running inside the editor.
            get { return false; }
        }

        /// <summary>The folder named by GAME_DATA_DIR, else a folder under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IslandDefence");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static void Quit()
        {
            Host.QuitRequested = true;
        }
    }

    /// <summary>Integer and float preferences kept in prefs.json under the data folder, written on each set.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "prefs.json"); }
        }

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, JsonElement>();
                }
                return values;
            }
        }

        private static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JsonElement e) && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            // A number stored by SetInt also reads back through GetFloat here, and so does a whole
            // float through GetInt. Unity keeps the types apart and returns the default instead.
            return Values.TryGetValue(key, out JsonElement e) && e.TryGetSingle(out float v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        /// <summary>Host hook: forget the cached values so the file is read again.</summary>
        public static void Reload()
        {
            values = null;
        }
    }

    public static class Debug
    {
        /// <summary>Host hook: receives each line ("Log", "Warning", "Error", "Exception") instead of the console.</summary>
        public static Action<string, string> Logged;
        public static int ErrorCount;
        public static int ExceptionCount;
        public static int WarningCount;

        private static void Write(string level, string message)
        {
            if (Logged != null)
            {
                Logged(level, message);
            }
            else
            {
                Console.WriteLine(level + ": " + message);
            }
        }

        public static void Log(object message)
        {
            Write("Log", message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            WarningCount++;
            Write("Warning", message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            ErrorCount++;
            Write("Error", message == null ? "Null" : message.ToString());
        }

        public static void LogException(Exception exception)
        {
            ExceptionCount++;
            Write("Exception", exception.ToString());
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute()
        {
        }

        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }
    }
}
