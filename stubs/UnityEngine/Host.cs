// Stand-in for the Unity engine's player loop: the scene's object list, message dispatch by name, deferred
// destruction and the frame order. Its public static members are the host hooks that the start and tests use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Per-frame systems of the stand-ins, run in this order after Update.</summary>
    public enum FramePhase
    {
        Physics,
        Navigation,
        Tweens,
        Clocks
    }

    public static class Host
    {
        /// <summary>While true, new GameObjects are assets outside the scene: no messages, not found.</summary>
        public static bool LoadingAssets;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        private static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<FramePhase, List<Action>> systems = new Dictionary<FramePhase, List<Action>>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Register(FramePhase phase, Action step)
        {
            if (!systems.TryGetValue(phase, out List<Action> list))
            {
                systems[phase] = list = new List<Action>();
            }
            list.Add(step);
        }

        /// <summary>
        /// Runs one frame of dt seconds of real time. UI input (a click, hover, typed text) runs where the
        /// engine's UI event system handles it: after the frame's Starts, before the scripts' Update.
        /// </summary>
        public static void Step(float dt, Action uiInput = null)
        {
            Time.Advance(dt);
            RunStarts();
            // Registered physics steps run exactly once per Step whatever dt is, whereas Unity
            // runs its fixed-timestep physics zero or more times per frame depending on the
            // elapsed time.
            RunPhase(FramePhase.Physics);
            uiInput?.Invoke();
            Broadcast("Update");
            RunPhase(FramePhase.Navigation);
            RunPhase(FramePhase.Tweens);
            RunPhase(FramePhase.Clocks);
            Broadcast("LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every scene object at once and clears pending work (for tests).</summary>
        public static void ResetScene()
        {
            foreach (GameObject go in scene.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            pendingDestroy.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return scene.ToArray();
        }

        internal static IEnumerable<Component> SceneComponents()
        {
            foreach (GameObject go in scene.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void Track(GameObject go)
        {
            if (!go.isAsset)
            {
                scene.Add(go);
            }
        }

        private static void RunPhase(FramePhase phase)
        {
            if (systems.TryGetValue(phase, out List<Action> list))
            {
                foreach (Action step in list.ToArray())
                {
                    try
                    {
                        step();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (Component c in SceneComponents())
                {
                    if (!c.started && c.awoken && c.IsEnabled && c.gameObject.activeInHierarchy)
                    {
                        c.started = true;
                        any = true;
                        Send(c, "Start");
                    }
                }
                if (!any)
                {
                    return;
                }
            }
        }

        private static void Broadcast(string message)
        {
            foreach (Component c in SceneComponents())
            {
                if (c.started && c.IsEnabled && !c.destroyed && c.gameObject.activeInHierarchy)
                {
                    Send(c, message);
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
                if (found != null)
                {
                    break;
                }
            }
            methods[(type, name)] = found;
            return found;
        }

        /// <summary>Calls the named message on one component if it has it; an exception is logged.</summary>
        internal static void Send(Component c, string message, params object[] args)
        {
            MethodInfo method = FindMethod(c.GetType(), message);
            if (method == null)
            {
                return;
            }
            object[] callArgs = method.GetParameters().Length == 0 ? null : args;
            try
            {
                method.Invoke(c, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Calls a message method by name on every component of the object.</summary>
        public static void SendMessage(GameObject go, string message, params object[] args)
        {
            // A message that no component has is skipped silently here, whereas Unity's
            // SendMessage logs an error by default when nothing receives it.
            foreach (Component c in go.components.ToArray())
            {
                if (!c.destroyed)
                {
                    Send(c, message, args);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.InScene && c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        private static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c.IsEnabled && !c.enableCalled && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                Send(c, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                Send(c, "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (!go.InScene || wasActive == go.activeInHierarchy)
            {
                return;
            }
            if (wasActive)
            {
                Deactivate(go);
            }
            else
            {
                Activate(go);
            }
        }

        private static void Activate(GameObject go)
        {
            if (!go.activeSelf)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                if (!c.destroyed)
                {
                    Wake(c);
                }
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Sleep(c);
            }
            foreach (Transform child in go.transform.Children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.InScene || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            for (int pass = 0; pass < 16 && pendingDestroy.Count > 0; pass++)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var subtree = new List<GameObject>();
                CollectSubtree(go, subtree);
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        Sleep(c);
                    }
                }
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c.awoken && !c.destroyed)
                        {
                            Send(c, "OnDestroy");
                        }
                    }
                }
                go.transform.DetachFromParent();
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    scene.Remove(g);
                }
            }
            else if (obj is Transform t)
            {
                // Destroying a Transform destroys its whole GameObject here, whereas Unity refuses
                // to destroy a Transform component and logs an error instead.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                Sleep(c);
                if (c.awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.Detach(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.Children)
            {
                CollectSubtree(child.gameObject, into);
            }
        }
    }
}
