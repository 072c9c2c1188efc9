// Stand-in for Unity's serializer as it touches components: which fields are serialized, the empty
// arrays, lists and [Serializable] objects a scene gives a new component, and Instantiate's copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        internal static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (; type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(Fields)) yield return f;
        }

        /// <summary>Null serialized arrays, lists and [Serializable] objects become empty ones, as a scene gives them.</summary>
        internal static void FillDefaults(object target)
        {
            foreach (var f in AllFields(target.GetType()))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(target, Activator.CreateInstance(t));
            }
        }
    }

    /// <summary>Instantiate: clones a hierarchy, re-pointing references inside it to the clone.</summary>
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject source, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Shell(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            foreach (var pair in map) if (pair.Key is GameObject g) ((GameObject)pair.Value).activeSelfValue = g.activeSelfValue;
            Lifecycle.Refresh(clone);
            return clone;
        }

        private static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag };
            go.activeSelfValue = false;
            map[source] = go;
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
                if (!(c is Transform)) map[c] = go.AddComponentInternal(c.GetType());
            foreach (Transform child in source.transform.Children)
            {
                GameObject childClone = Shell(child.gameObject, map);
                childClone.transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                foreach (var f in type.GetFields(Serialization.Fields))
                {
                    // Every instance field that is not static or readonly is copied, private
                    // unserialized ones included, while Unity's Instantiate copies only serialized
                    // fields.
                    if (f.IsStatic || f.IsInitOnly && !typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    if (type == typeof(Transform) || type == typeof(MonoBehaviour) || type == typeof(Behaviour)) continue;
                    f.SetValue(to, Copy(f.GetValue(from), map, 0));
                }
            if (from is Behaviour b) ((Behaviour)to).enabledNoNotify = b.enabled;
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // Each UnityEvent becomes a fresh empty instance here, so persistent listeners are
                // lost, whereas Unity copies them with the rest of the serialized data.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case string _: return value;
                // Arrays, lists and [Serializable] objects nested four deep or more are passed on
                // by reference here, while Unity copies serialized data down to a depth limit of
                // ten.
                case Array a when depth < 4:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return array;
                case IList list when depth < 4 && value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Copy(item, map, depth + 1));
                    return copy;
            }
            Type t = value.GetType();
            if (depth < 4 && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object obj = Activator.CreateInstance(t);
                foreach (var f in Serialization.AllFields(t)) if (!f.IsStatic) f.SetValue(obj, Copy(f.GetValue(value), map, depth + 1));
                return obj;
            }
            return value;
        }
    }
}
