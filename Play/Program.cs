/*
 * Drives the game's scene from typed or file-fed commands and prints the outcome of each one. Main
 * builds the scene, steps one frame, then reads lines and hands each to Run. Commands that act on
 * UI controls run inside InFrame, so they happen during a frame. Input commands change Input state
 * and step frames themselves. Log and FlushRepeats share lastLog and repeats: a Debug line logged
 * again straight after itself is counted, and the count is printed before the next different
 * output. Find and PathMatches resolve the path suffixes that click, hover, type, set and show
 * accept.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The start: builds the scene, then reads typed commands (README) and prints what each did, every
    /// Debug line and every exception the scripts threw.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// One fixed game step of 1/30 s; wait converts seconds to frames by it, so "wait 1" runs
        /// 30 frames.
        /// </summary>
        private const float FRAME = 1f / 30f;

        public static int Main(string[] args)
        {
            string file = null;
            // "--seed N" consumes two arguments; any other argument becomes the input file, and
            // the last one wins. A trailing "--seed" with no value is taken as the file name.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed" && i + 1 < args.Length)
                {
                    // The pre-increment skips the seed value so the next pass does not treat it as
                    // a file.
                    UnityEngine.Random.InitState(int.Parse(args[++i], CultureInfo.InvariantCulture));
                }
                else
                {
                    file = args[i];
                }
            }
            // Both culture settings are fixed so float parsing and printing such as "0.00" use '.'
            // on any machine.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            UnityEngine.Debug.Logged = Log;

            // The pointer starts in the middle of the screen, away from the edge-scrolling borders.
            Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            // The scene is built and one frame is stepped before any command is read.
            SceneBuilder.Build();
            Frames(1);
            TextReader input = file == null ? Console.In : new StreamReader(file);
            string line;
            // Reading stops when the game asks to quit, when input ends, or on a "quit" line.
            while (!Host.QuitRequested && (line = input.ReadLine()) != null)
            {
                // '#' starts a comment to end of line, so "click Menu/Play # start" runs "click
                // Menu/Play".
                int comment = line.IndexOf('#');
                line = (comment < 0 ? line : line.Substring(0, comment)).Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                // Flushing first keeps a pending repeat count above this command's echo rather
                // than below it.
                FlushRepeats();
                Console.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                // A failing command prints its exception and the loop carries on with the next
                // line.
                try
                {
                    string result = Run(line);
                    // Repeats logged during the command are reported before its result line.
                    FlushRepeats();
                    Console.WriteLine(result);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[Exception] " + e);
                }
            }
            Console.WriteLine(Host.QuitRequested ? "The game quit." : "End of input.");
            // Tearing the scene down lets SteamManager shut the Steam stand-in down, which saves it.
            Host.ResetScene();
            return 0;
        }

        /// <summary>
        /// Last printed Debug line and how many identical lines followed it; three equal warnings
        /// print once, then "(the line above 2 more times)".
        /// </summary>
        private static string lastLog;
        private static int repeats;

        /// <summary>A line logged again straight after itself is counted rather than printed again.</summary>
        private static void Log(string level, string message)
        {
            string line = "[" + level + "] " + message;
            if (line == lastLog)
            {
                repeats++;
                return;
            }
            FlushRepeats();
            Console.WriteLine(line);
            lastLog = line;
        }

        private static void FlushRepeats()
        {
            if (repeats > 0)
            {
                Console.WriteLine("(the line above " + repeats + " more times)");
            }
            repeats = 0;
            // Clearing lastLog means the same line logged after a command echo is printed again,
            // not folded into the earlier count.
            lastLog = null;
        }

        private static void Frames(int count)
        {
            // Stops early once the game asks to quit, so "wait" may run fewer frames than it
            // reports.
            for (int i = 0; i < count && !Host.QuitRequested; i++)
            {
                Host.Step(FRAME);
            }
        }

        private static string Run(string line)
        {
            // Only the first space separates the command; the rest keeps its inner spaces and is
            // trimmed.
            string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (command)
            {
                case "wait":
                    // Seconds are rounded to whole frames: "wait 0.5" runs 15 frames, "wait 0.01"
                    // runs none.
                    int frames = Mathf.RoundToInt(Number(rest) / FRAME);
                    Frames(frames);
                    return "waited " + frames + " frames; game time " + Time.time.ToString("0.00");
                case "frames":
                    Frames(int.Parse(rest));
                    return "ran " + rest + " frames";
                case "click":
                    // UI actions go through InFrame so they run inside a frame, between the
                    // frame's Starts and the scripts' Update.
                    return InFrame(() => Click(rest));
                case "hover":
                case "leave":
                    return InFrame(() => Hover(rest, command == "hover"));
                case "type":
                    return InFrame(() => TypeText(rest));
                case "set":
                    return InFrame(() => Set(rest));
                case "press":
                    // Press steps one frame after setting the key. Hold and release only change
                    // input state and act on the next frame stepped.
                    Input.Press(rest);
                    Frames(1);
                    return "pressed " + rest;
                case "hold":
                    Input.Hold(rest);
                    return "holding " + rest;
                case "release":
                    Input.Release(rest);
                    return "released " + rest;
                case "axis":
                    // The axis name may contain spaces, so the value is the part after the last
                    // space: "axis Mouse ScrollWheel -1" sets "Mouse ScrollWheel" to -1.
                    int split = rest.LastIndexOf(' ');
                    Input.SetAxis(rest.Substring(0, split), Number(rest.Substring(split + 1)));
                    return "axis " + rest;
                case "point":
                    return Point(rest);
                case "mouse":
                    string[] xy = rest.Split(' ');
                    Input.mousePosition = new Vector3(Number(xy[0]), Number(xy[1]), 0f);
                    // Moving the pointer by screen coordinates marks it as not over UI.
                    EventSystem.PointerOverUI = false;
                    return "pointer at screen " + Input.mousePosition;
                case "show":
                    // "show" with no path describes the Canvas; "world" with no path lists every
                    // active root object except the Canvas.
                    return Show(rest.Length == 0 ? "Canvas" : rest, true);
                case "world":
                    return Show(rest, false);
                case "overlay":
                    Steamworks.SteamHost.RaiseOverlay();
                    Frames(1);
                    return "the overlay opened";
                default:
                    return "unknown command: " + command;
            }
        }

        /// <summary>
        /// Runs one frame with a UI action inside it, where the engine's UI event system acts: after the
        /// frame's Starts, before the scripts' Update. Returns what the action said.
        /// </summary>
        private static string InFrame(Func<string> action)
        {
            string result = null;
            // The action's exception is captured inside the frame callback and rethrown once Step
            // has returned, so the frame completes and the original stack trace is kept.
            ExceptionDispatchInfo thrown = null;
            Host.Step(FRAME, () =>
            {
                try
                {
                    result = action();
                }
                catch (Exception e)
                {
                    thrown = ExceptionDispatchInfo.Capture(e);
                }
            });
            thrown?.Throw();
            return result;
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        private static string FullPath(Transform t)
        {
            // Builds the name chain from the root down, such as "Canvas/Menu/Play".
            return t.parent == null ? t.name : FullPath(t.parent) + "/" + t.name;
        }

        private static bool PathMatches(Transform t, string[] parts)
        {
            // Walks the parts from last to first while climbing the parents, so a path only has to
            // match the end of the real one. "Menu/Play" matches "Canvas/Menu/Play". An object
            // with fewer ancestors than parts fails on a null parent.
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
            {
                // A part also matches name + "(Clone)", so instantiated prefabs can be named
                // without the suffix.
                if (t == null || (t.name != parts[i] && t.name != parts[i] + "(Clone)"))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The one active object whose full path ends with the given names.</summary>
        private static GameObject Find(string path, out string error, System.Type control = null)
        {
            string[] parts = path.Split('/');
            // When a control type is given, objects without that component are never candidates.
            // Other objects at the same path therefore do not make the match ambiguous.
            List<GameObject> found = Host.SceneObjects()
                .Where(go => go.activeInHierarchy && PathMatches(go.transform, parts)
                    && (control == null || go.GetComponent(control) != null)).ToList();
            // A name given in full wins over one matched by leaving out "(Clone)".
            if (found.Count(go => go.name == parts[parts.Length - 1]) == 1)
            {
                found.RemoveAll(go => go.name != parts[parts.Length - 1]);
            }
            // The call succeeds only with exactly one match. With several, the error lists up to
            // five full paths so the path can be lengthened.
            error = found.Count == 0 ? "no active object at " + path
                : found.Count > 1 ? found.Count + " active objects at " + path + ": "
                    + string.Join(", ", found.Take(5).Select(go => FullPath(go.transform)))
                : null;
            return error == null ? found[0] : null;
        }

        private static string Click(string path)
        {
            GameObject go = Find(path, out string error, typeof(Button));
            Button button = go == null ? null : go.GetComponent<Button>();
            if (go == null || button == null)
            {
                return error ?? path + " is not a button";
            }
            // Both an inactive button and a non-interactable button are refused before anything is
            // invoked.
            if (!button.IsActive() || !button.IsInteractable())
            {
                return path + " is not interactable";
            }
            // The flag is set before onClick so game code that checks whether the pointer is over
            // UI treats this as a UI click. Only onClick listeners run; no pointer events are
            // sent.
            EventSystem.PointerOverUI = true;
            button.onClick.Invoke();
            return "clicked " + FullPath(go.transform);
        }

        private static string Hover(string path, bool enter)
        {
            GameObject go = Find(path, out string error);
            if (go == null)
            {
                return error;
            }
            var data = new PointerEventData(EventSystem.current);
            if (enter)
            {
                EventSystem.PointerOverUI = true;
                // Only handlers on the found object itself are called. Leaving does not reset
                // PointerOverUI.
                foreach (IPointerEnterHandler handler in go.GetComponents<IPointerEnterHandler>())
                {
                    handler.OnPointerEnter(data);
                }
            }
            else
            {
                foreach (IPointerExitHandler handler in go.GetComponents<IPointerExitHandler>())
                {
                    handler.OnPointerExit(data);
                }
            }
            return (enter ? "hovering " : "left ") + FullPath(go.transform);
        }

        private static string TypeText(string rest)
        {
            // Names hold spaces, so the path is the longest leading part that names an object.
            string path = rest, text = "", error = null;
            GameObject go = null;
            // Tries the whole rest as the path, then cuts at each earlier space. For "Name Field
            // hello world" it tries the full text, then "Name Field hello", then "Name Field",
            // which leaves text "hello world". If nothing matches, the error from the shortest try
            // is kept.
            for (int split = rest.Length; split > 0 && go == null; split = rest.LastIndexOf(' ', split - 1))
            {
                path = rest.Substring(0, split);
                text = split < rest.Length ? rest.Substring(split + 1) : "";
                go = Find(path, out error, typeof(TMP_InputField));
            }
            TMP_InputField field = go == null ? null : go.GetComponent<TMP_InputField>();
            if (field == null)
            {
                return error ?? path + " is not an input field";
            }
            // Setting text alone does not signal the end of editing, so end-edit listeners are
            // invoked with the same text.
            field.text = text;
            field.onEndEdit.Invoke(text);
            return "typed \"" + text + "\" into " + FullPath(go.transform);
        }

        private static string Set(string rest)
        {
            // The value is the last word; the path before it may contain spaces.
            int split = rest.LastIndexOf(' ');
            string path = rest.Substring(0, split);
            string value = rest.Substring(split + 1);
            GameObject go = Find(path, out string error, typeof(Selectable));
            if (go == null)
            {
                return error;
            }
            // Checked in order toggle, slider, dropdown. A toggle takes "true" or "false", a
            // slider a float and a dropdown an option index.
            if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                toggle.isOn = bool.Parse(value);
            }
            else if (go.GetComponent<Slider>() is Slider slider)
            {
                slider.value = Number(value);
            }
            else if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                dropdown.value = int.Parse(value);
            }
            else
            {
                return path + " is not a toggle, slider or dropdown";
            }
            return "set " + FullPath(go.transform) + " to " + value;
        }

        private static string Point(string rest)
        {
            string[] xz = rest.Split(' ');
            // The ray starts at height 1000 and reaches 2000 down, so it covers ground from 1000
            // to -1000. With no Ground or Water hit, the target sits at height 0.
            var top = new Vector3(Number(xz[0]), 1000f, Number(xz[1]));
            int surface = LayerMask.GetMask("Ground", "Water");
            Vector3 target = Physics.Raycast(new Ray(top, Vector3.down), out RaycastHit hit, 2000f, surface)
                ? hit.point : new Vector3(top.x, 0f, top.z);
            Input.mousePosition = Camera.main.WorldToScreenPoint(target);
            EventSystem.PointerOverUI = false;
            // One frame lets the game's scripts read the new pointer position before the camera
            // ray below is checked.
            Frames(1);
            // The game's own rays come from the camera, so a hill in front may take the pointer.
            if (Meldelin.Utilities.RaycastMousePosition(out hit, surface))
            {
                target = hit.point;
            }
            return "pointer over " + target + " (screen " + Input.mousePosition + ")";
        }

        private static string Show(string path, bool ui)
        {
            var text = new StringBuilder();
            // An empty path only arrives from "world" with no argument.
            if (path.Length > 0)
            {
                GameObject root = Find(path, out string error);
                if (root == null)
                {
                    return error;
                }
                Describe(root.transform, 0, text);
            }
            else
            {
                foreach (GameObject go in Host.SceneObjects())
                {
                    if (go.transform.parent == null && go.activeInHierarchy && go.name != "Canvas")
                    {
                        Describe(go.transform, 0, text);
                    }
                }
            }
            return text.ToString().TrimEnd();
        }

        private static void Describe(Transform t, int depth, StringBuilder text)
        {
            // An inactive object is skipped with its whole subtree.
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            // Two spaces of indent per level of depth.
            text.Append(new string(' ', depth * 2)).Append(t.name);
            // World objects show position and any non-unit scale; UI objects with a RectTransform
            // show neither.
            if (!(t is RectTransform))
            {
                text.Append(" ").Append(t.position);
                if (t.localScale != Vector3.one)
                {
                    text.Append(" scale ").Append(t.localScale);
                }
            }
            foreach (Component c in t.GetComponents<Component>())
            {
                // A component is appended only when its parameterless ToString is declared on a
                // type other than Component, found by reflection, so components without their own
                // text are left out.
                if (!(c is Transform) && c.GetType().GetMethod("ToString", System.Type.EmptyTypes).DeclaringType != typeof(Component))
                {
                    text.Append(" | ").Append(c.ToString());
                }
            }
            text.AppendLine();
            for (int i = 0; i < t.childCount; i++)
            {
                Describe(t.GetChild(i), depth + 1, text);
            }
        }
    }
}
