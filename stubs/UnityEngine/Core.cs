// Stand-in for Unity's object model: objects, components, behaviours, transforms and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) => this.loadType = loadType;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool destroyed;
        public virtual string name { get; set; }

        /// <summary>
        /// A destroyed object converts to false and equals null, as in Unity.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object o) { if (o) Host.destroyQueue.Add(o); }

        /// <summary>
        /// Passing true makes this stub return components on inactive objects too, unlike Unity,
        /// whose FindFirstObjectByType skips inactive objects by default.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object =>
            Host.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>(true)).FirstOrDefault();

        /// <summary>
        /// Clones the hierarchy. Serialized fields are copied (public or [SerializeField] ones of
        /// the game's classes, the engine's own state but what is marked [NonSerialized]);
        /// references to objects inside the clone are remapped, runtime listeners are not copied.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            var copy = Clone(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform))
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            if (parent) copy.transform.SetParent(parent, worldPositionStays);
            copy.active = source.activeSelf;
            if (copy.activeInHierarchy) copy.transform.ActiveChanged(true);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { active = false };
            if (source.transform is RectTransform r)
            {
                var rect = go.AddComponent<RectTransform>();
                rect.anchorMin = r.anchorMin; rect.anchorMax = r.anchorMax; rect.pivot = r.pivot;
                rect.anchoredPosition = r.anchoredPosition; rect.sizeDelta = r.sizeDelta;
            }
            else go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go; map[source.transform] = go.transform;
            foreach (var component in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.gameObject = go; go.components.Add(clone); map[component] = clone;
            }
            foreach (var child in source.transform.children) Clone(child.gameObject, map).transform.SetParent(go.transform, false);
            if (source.activeSelf) go.active = true;
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    bool engine = type.Assembly == typeof(Object).Assembly;
                    // Unity serializes a UnityEvent's persistent listeners and copies them to the
                    // clone. This stub skips every UnityEvent field, so the clone keeps only the
                    // event its own field initializer made.
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Events.UnityEventBase).IsAssignableFrom(field.FieldType) || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    if (!engine && !field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                    var value = field.GetValue(from);
                    field.SetValue(to, value is Object o && map.TryGetValue(o, out var mapped) ? mapped : value);
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool active = true;
        public Transform transform => (Transform)components[0];

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Host.roots.Add(this);
            foreach (var type in types) AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) transform.ActiveChanged(!was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// UI components need a RectTransform, so adding one replaces a plain Transform. Awake
        /// runs at once when the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || type == typeof(Canvas))
                if (transform is not RectTransform) UseRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour b && activeInHierarchy) b.Activate();
            return component;
        }

        void UseRectTransform()
        {
            var old = transform;
            var rect = new RectTransform { gameObject = this, children = old.children, localRotation = old.localRotation, localScale = old.localScale };
            foreach (var child in rect.children) child.parentTransform = rect;
            components[0] = rect;
            if (old.parent != null) old.parent.children[old.parent.children.IndexOf(old)] = rect;
            rect.parentTransform = old.parent;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject g) { if (!includeInactive && !g.activeInHierarchy) return; found.AddRange(g.components.OfType<T>()); foreach (var child in g.transform.children) Walk(child.gameObject); }
            Walk(this);
            return found.ToArray();
        }

        /// <summary>
        /// Finds an active object by name anywhere in the scene.
        /// </summary>
        public static GameObject Find(string name) =>
            Host.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Unity's parameterless GetComponentsInParent skips inactive objects. This stub collects
        /// from every ancestor whether active or not, and GetComponentInParent below does the same.
        /// </summary>
        public T[] GetComponentsInParent<T>() { var found = new List<T>(); for (var t = transform; t != null; t = t.parent) found.AddRange(t.gameObject.components.OfType<T>()); return found.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) { var found = t.GetComponent<T>(); if (found != null) return found; }
            return default;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        [NonSerialized] internal bool awoken, started, enableSent;

        public bool enabled
        {
            get => isEnabled;
            set { if (isEnabled == value) return; isEnabled = value; if (gameObject.activeInHierarchy && awoken) Enable(value); }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy && !destroyed;

        internal void Activate()
        {
            if (!awoken) { awoken = true; Host.Send(this, "Awake"); }
            if (isEnabled && !destroyed) Enable(true);
        }

        internal void Enable(bool on)
        {
            if (enableSent == on) return;
            enableSent = on;
            Host.Send(this, on ? "OnEnable" : "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Unity refuses to start a coroutine on an inactive object and logs an error. This stub
        /// has no such check and starts it anyway.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this };
            coroutine.stack.Push(routine);
            Host.coroutines.Add(coroutine);
            Host.Resume(coroutine);
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new();
        internal MonoBehaviour owner;
        internal object waiting;
        internal int resumeFrame;
        internal bool done;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public class AsyncOperation
    {
        internal Func<bool> finished;
        public bool isDone => finished();
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new();
        Vector3 position3;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public virtual Vector3 localPosition { get => position3; set => position3 = value; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>
        /// With worldPositionStays Unity also keeps the world rotation. This stub keeps
        /// localRotation, so the world rotation changes when the new parent is rotated differently.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 world = position, scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this); else Host.roots.Remove(gameObject);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this); else Host.roots.Add(gameObject);
            if (worldPositionStays)
            {
                var p = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
                position = world;
            }
            if (was != gameObject.activeInHierarchy) ActiveChanged(!was);
        }

        /// <summary>
        /// Sends Awake/OnEnable or OnDisable down the hierarchy when it turns active or inactive.
        /// </summary>
        internal void ActiveChanged(bool active)
        {
            if (active && !gameObject.activeInHierarchy) return;
            foreach (var b in gameObject.components.OfType<Behaviour>().ToArray())
                if (active) b.Activate(); else if (b.awoken) b.Enable(false);
            foreach (var child in children.ToArray()) if (child.gameObject.activeSelf) child.ActiveChanged(active);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/')) { t = t.children.FirstOrDefault(c => c.name == part); if (t == null) return null; }
            return t;
        }
        public bool IsChildOf(Transform other) { for (var t = this; t != null; t = t.parent) if (t == other) return true; return false; }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? v : parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parent != null) p = parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, localScale.z == 0 ? 0 : v.z / localScale.z);
        }
    }

    /// <summary>
    /// Unity's layout: the pivot sits at anchoredPosition from the anchor reference point, which
    /// is the anchor rectangle interpolated by the pivot; the size is the anchor rectangle plus
    /// sizeDelta. A root object with a Canvas covers the screen.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        Vector2 min = new(.5f, .5f), max = new(.5f, .5f), pivotPoint = new(.5f, .5f), anchored, size = new(100, 100);
        float depth;

        public Vector2 anchorMin { get => min; set => min = value; }
        public Vector2 anchorMax { get => max; set => max = value; }
        public Vector2 pivot { get => pivotPoint; set => pivotPoint = value; }
        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }

        bool ScreenCanvas => parent == null && GetComponent<Canvas>() != null;
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
        Vector2 Size => ScreenCanvas ? new Vector2(Screen.width, Screen.height) : Vector2.Scale(ParentRect.size, max - min) + size;
        Vector2 AnchorReference { get { var p = ParentRect; return p.min + Vector2.Scale(p.size, min + Vector2.Scale(max - min, pivotPoint)); } }

        public Rect rect { get { var s = Size; return new Rect(-pivotPoint.x * s.x, -pivotPoint.y * s.y, s.x, s.y); } }

        public override Vector3 localPosition
        {
            get { if (ScreenCanvas) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0); var a = AnchorReference + anchored; return new Vector3(a.x, a.y, depth); }
            set { anchored = new Vector2(value.x, value.y) - AnchorReference; depth = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(size, pivotPoint);
            set { var offset = value - offsetMin; size -= offset; anchored += Vector2.Scale(offset, Vector2.one - pivotPoint); }
        }
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(size, Vector2.one - pivotPoint);
            set { var offset = value - offsetMax; size += offset; anchored += Vector2.Scale(offset, pivotPoint); }
        }

        /// <summary>
        /// Bottom-left, top-left, top-right, bottom-right, in world space.
        /// </summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin)); corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax)); corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public sealed class Camera : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>
        /// This stub ignores the camera and always returns true. Unity uses the camera for Screen
        /// Space - Camera and world-space canvases, and returns false when the point's ray misses
        /// the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null) =>
            rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
    }
}
