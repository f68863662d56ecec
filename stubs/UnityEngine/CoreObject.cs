// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): scene membership, activation, the message life cycle and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName = string.Empty;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags;

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            // Uses the short type name. Unity's Object writes the full type name with its
            // namespace inside the parentheses.
            return name + " (" + GetType().Name + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Host.QueueDestroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Host.DestroyNow(obj);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.SceneComponents().OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.SceneComponents().OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        private bool active = true;
        private string tagName = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        /// <summary>Listing typeof(RectTransform) makes the object's transform a RectTransform.</summary>
        public GameObject(string name, params Type[] componentTypes) : this(name, Array.IndexOf(componentTypes, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in componentTypes)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            isAsset = Host.LoadingAssets;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            Host.Track(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any number is accepted here. Unity's layer setter rejects a value outside 0 to 31 with
        /// an error.
        /// </summary>
        public int layer;

        public string tag
        {
            get { return tagName; }
            // Any string is stored in this stub. Unity throws a UnityException when the tag is not
            // defined in the project.
            set { tagName = value; }
        }

        public bool CompareTag(string tag)
        {
            return tagName == tag;
        }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
            }
        }

        internal bool InScene
        {
            get { return !isAsset && !destroyed; }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool before = activeInHierarchy;
            active = value;
            Host.ActivationChanged(this, before);
        }

        internal void SetActiveQuietly(bool value)
        {
            active = value;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Host.ComponentAdded(component);
            return component;
        }

        internal void AttachClone(Component component)
        {
            if (component is Transform t)
            {
                transform = t;
            }
            Attach(component);
        }

        internal void Detach(Component component)
        {
            components.Remove(component);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T match && !c.destroyed)
                {
                    return match;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>
        /// The object itself is always searched; below it, children switched off themselves (and what
        /// they hold) are left out unless includeInactive.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.Children)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    Collect(child, includeInactive, found);
                }
            }
        }

        public T GetComponentInParent<T>()
        {
            // Parents that are switched off are searched too in this stub. Unity's
            // GetComponentInParent without includeInactive only returns components on active
            // objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component found = t.gameObject.GetComponent(type);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The first active scene object with this name; a path with '/' is matched from a root.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Host.SceneObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (name.Contains("/"))
                {
                    string trimmed = name.TrimStart('/');
                    string first = trimmed.Split('/')[0];
                    if (go.transform.parent == null && go.name == first)
                    {
                        Transform found = trimmed == first ? go.transform : go.transform.Find(trimmed.Substring(first.Length + 1));
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                else if (go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public override string ToString()
        {
            // Gives just the name here. Unity's GameObject also appends its type in parentheses.
            return name;
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        /// <summary>Whether the host treats the component as enabled (only a Behaviour can be switched off).</summary>
        internal virtual bool IsEnabled
        {
            get { return true; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return gameObject.GetComponentInParent(type);
        }

        public override string ToString()
        {
            // Gives only the type name here. Unity also puts the owning object's name before it.
            return GetType().Name;
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        internal override bool IsEnabled
        {
            get { return isEnabled; }
        }

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                Host.EnabledChanged(this);
            }
        }

        internal void SetEnabledQuietly(bool value)
        {
            isEnabled = value;
        }

        public bool isActiveAndEnabled
        {
            get { return isEnabled && !destroyed && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
    }
}
