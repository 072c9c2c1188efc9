// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// the lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) and coroutines.
// Lifecycle methods are private and found by name, as Unity does. Frames are stepped by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; } = "";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// ToString gives only the name here, where Unity appends the object's type in parentheses.
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Destruction happens at once here, so the object compares equal to null straight after
        /// the call; Unity delays it until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Only GameObjects and components are handled: any other object, such as a
            // ScriptableObject, leaves source null here, while Unity copies such objects.
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            GameObject clone = Cloner.Clone(source, parent, worldPositionStays);
            if (original is GameObject) return clone as T;
            int index = source.components.IndexOf((Component)(Object)original);
            return clone.components[index] as T;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform));
        }
        public GameObject(string name, params Type[] types) : this(name)
        {
            foreach (var type in types) AddComponent(type);
        }

        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            Lifecycle.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (typeof(RectTransform).IsAssignableFrom(type) && !(transform is RectTransform))
            {
                // A UI object's Transform becomes a RectTransform, keeping its place in the hierarchy.
                var old = transform;
                var rect = new RectTransform();
                rect.Attach(this);
                rect.CopyFrom(old);
                components[0] = rect;
                return rect;
            }
            var component = AddComponentInternal(type);
            Lifecycle.Refresh(this);
            return component;
        }

        internal Component AddComponentInternal(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Serialization.FillDefaults(component);
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        public bool CompareTag(string value) => tag == value;

        internal void DestroyTree()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray()) c.DestroyComponent(false);
            destroyed = true;
            if (transform.parent != null) transform.parent.Children.Remove(transform);
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        internal void Attach(GameObject go) { owner = go; name = go.name; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public new string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.transform.GetComponentsInChildren<T>(includeInactive);

        internal void DestroyComponent(bool detach = true)
        {
            if (destroyed) return;
            if (this is MonoBehaviour mb) Lifecycle.Destroying(mb);
            destroyed = true;
            // A Transform passed to Destroy is marked destroyed but kept in the list here, whereas
            // Unity refuses to destroy a Transform and logs an error.
            if (detach && !(this is Transform)) owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Lifecycle.Refresh(gameObject);
            }
        }
        internal bool enabledNoNotify { set => enabledValue = value; }
        public bool isActiveAndEnabled => enabledValue && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.isDone = true;
            coroutines.Remove(coroutine);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) StopCoroutine(c);
        }
    }

    /// <summary>A data asset; the host makes it with CreateInstance and fills its fields.</summary>
    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is called on the new asset here, unlike Unity, which sends both
        /// from CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.FillDefaults(so);
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    /// <summary>Calls the lifecycle methods as Unity does.</summary>
    internal static class Lifecycle
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal static readonly List<Camera> cameras = new List<Camera>();

        internal static void Call(MonoBehaviour mb, string method)
        {
            for (var type = mb.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    var result = m.Invoke(mb, null);
                    // Any message that returns an IEnumerator is run as a coroutine here, Update
                    // and LateUpdate included; Unity does this for Start but reports an error for
                    // Update.
                    if (result is IEnumerator routine) mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }

        /// <summary>Brings every behaviour under the object in line with its activation.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active)
                {
                    if (!mb.awoken)
                    {
                        mb.awoken = true;
                        all.Add(mb);
                        Call(mb, "Awake");
                    }
                    if (mb.enabled && !mb.enabledCalled && go.activeInHierarchy)
                    {
                        mb.enabledCalled = true;
                        Call(mb, "OnEnable");
                    }
                }
                if ((!go.activeInHierarchy || !mb.enabled) && mb.enabledCalled)
                {
                    mb.enabledCalled = false;
                    Call(mb, "OnDisable");
                }
                if (!go.activeInHierarchy) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.Children.ToArray()) Refresh(child.gameObject);
        }

        internal static void Destroying(MonoBehaviour mb)
        {
            if (mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Call(mb, "OnDisable");
            }
            mb.StopAllCoroutines();
            if (mb.awoken) Call(mb, "OnDestroy");
            all.Remove(mb);
        }

        internal static void Frame()
        {
            var live = all.Where(mb => !mb.destroyed && mb.isActiveAndEnabled).ToArray();
            foreach (var mb in live)
                if (!mb.started && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (var mb in live) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (var mb in live)
                foreach (var c in mb.coroutines.ToArray())
                    if (!mb.destroyed && mb.gameObject.activeInHierarchy) c.Resume();
            foreach (var mb in live) if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only one required type is held here; Unity's attribute also has constructors taking two
        /// or three types, stored in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
    public sealed class SpaceAttribute : PropertyAttribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    /// <summary>
    /// The bounds are dropped here, unlike Unity, which keeps them in the attribute's min and max
    /// fields.
    /// </summary>
    public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : PropertyAttribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
}
