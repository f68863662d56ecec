// Stand-in for the Unity engine's Object.Instantiate: copies a whole hierarchy and each component's
// serialized fields, pointing references inside the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component sourceComponent ? sourceComponent.gameObject : original as GameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }

            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";

            Transform t = copy.transform;
            if (parent != null)
            {
                t.SetParentQuietly(parent);
            }
            if (placed)
            {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent != null)
            {
                t.localPosition = source.transform.localPosition;
                t.localRotation = source.transform.localRotation;
            }

            if (!copy.isAsset)
            {
                Host.ActivationChanged(copy, false);
            }
            return original is GameObject ? copy : map[original];
        }

        private static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyAllFields(original, copy, original.GetType(), typeof(Object), new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            copy.SetActiveQuietly(source.activeSelf);
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachClone(component);
                map[c] = component;
            }
            foreach (Transform child in from.Children)
            {
                if (!child.destroyed)
                {
                    GameObject childCopy = CopyHierarchy(child.gameObject, map);
                    childCopy.transform.SetParentQuietly(to);
                }
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour fromBehaviour)
            {
                ((Behaviour)to).SetEnabledQuietly(fromBehaviour.enabled);
            }
            if (from is Transform)
            {
                return;
            }
            CopyAllFields(from, to, from.GetType(), typeof(Behaviour), map);
        }

        /// <summary>
        /// Fields the engine would serialize: public or [SerializeField] fields of the game's types, and every
        /// field of the stand-ins' own types, stopping at the given base type.
        /// </summary>
        private static FieldInfo[] SerializedFields(Type type, Type stopAt)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            var fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != stopAt && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Cloner).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                    {
                        continue;
                    }
                    if (standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        fields.Add(f);
                    }
                }
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        private static void CopyAllFields(object from, object to, Type type, Type stopAt, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(type, stopAt))
            {
                if (Copyable(f.FieldType))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
                }
            }
        }

        private static bool Copyable(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsArray)
            {
                return Copyable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Copyable(type.GetGenericArguments()[0]);
            }
            // Any value type is copied here, even a struct without [Serializable]. Unity's
            // serializer leaves such a struct out, so in Unity the clone's field would not get the
            // source's value.
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsDefined(typeof(SerializableAttribute), false) && !type.IsInterface;
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map)
        {
            // A null field stays null in this stub's copy. Unity's serializer has no null for
            // serialized arrays, lists or serializable class fields, so it gives the clone an
            // empty array or list or a new default instance instead.
            if (value == null)
            {
                return null;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), element, map), i);
                }
                return result;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type element = type.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    result.Add(CopyValue(item, element, map));
                }
                return result;
            }
            object copy = Activator.CreateInstance(type, true);
            CopyAllFields(value, copy, type, typeof(object), map);
            return copy;
        }
    }
}
