// Stand-in for the engine's player loop: the host program loads the game, runs frames, hands in
// taps and touches, and reads what is on the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<Coroutine> coroutines = new();
        internal static readonly List<Object> destroyQueue = new();
        internal static readonly List<Networking.UnityWebRequest> requests = new();
        static readonly Queue<Touch[]> touchFrames = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal static int width = 1080, height = 1920;
        public static bool QuitRequested { get; internal set; }
        public static int PendingRequests => requests.Count;
        public static int ExitCode { get; internal set; }

        /// <summary>
        /// Runs the game's RuntimeInitializeOnLoadMethod methods: BeforeSceneLoad, then, unless
        /// the game quit, AfterSceneLoad.
        /// </summary>
        public static void Load(Assembly game)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(m => m.attribute != null).ToList();
            foreach (var stage in new[] { RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
                foreach (var (method, _) in methods.Where(m => m.attribute.loadType == stage))
                {
                    if (QuitRequested) return;
                    try { method.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                }
        }

        /// <summary>
        /// One frame: finished requests, input, Start, Update, coroutines, LateUpdate, dirty
        /// graphics, then the destroys of the frame.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (var request in requests.ToArray()) if (request.Poll()) requests.Remove(request);
            Input.current = touchFrames.Count > 0 ? touchFrames.Dequeue() : Array.Empty<Touch>();
            var behaviours = Behaviours();
            foreach (var b in behaviours) if (b.isActiveAndEnabled && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours) if (b.isActiveAndEnabled && b.started) Send(b, "Update");
            foreach (var c in coroutines.ToArray()) if (!c.done && Time.frameCount >= c.resumeFrame) Resume(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var b in behaviours) if (b.isActiveAndEnabled && b.started) Send(b, "LateUpdate");
            foreach (var (_, g) in DrawOrder()) g.Rebuild();
            while (destroyQueue.Count > 0)
            {
                var doomed = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in doomed) DestroyNow(o);
            }
        }

        public static void Tap(Vector2 point) => EventSystem.taps.Enqueue(point);
        public static void Touches(IEnumerable<Touch[]> frames) { foreach (var f in frames) touchFrames.Enqueue(f); }
        public static void Resize(int w, int h) { width = w; height = h; }

        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours())
                if (paused) { Send(b, "OnApplicationFocus", false); Send(b, "OnApplicationPause", true); }
                else { Send(b, "OnApplicationPause", false); Send(b, "OnApplicationFocus", true); }
        }

        /// <summary>
        /// Ends the scene and the frame loop's state so the game can be loaded again.
        /// </summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray()) DestroyNow(root);
            roots.Clear(); coroutines.Clear(); destroyQueue.Clear();
            foreach (var request in requests.ToArray()) request.Abort();
            requests.Clear(); touchFrames.Clear(); EventSystem.taps.Clear();
            PlayerPrefs.Forget();
            QuitRequested = false; ExitCode = 0;
        }

        static List<Behaviour> Behaviours()
        {
            var found = new List<Behaviour>();
            foreach (var root in roots.ToArray()) found.AddRange(root.GetComponentsInChildren<Behaviour>());
            return found;
        }

        /// <summary>
        /// Unity's messages are found by name, from the most derived class up.
        /// </summary>
        internal static void Send(Behaviour b, string message, params object[] args)
        {
            if (!messages.TryGetValue((b.GetType(), message), out var method))
            {
                var types = args.Select(a => a.GetType()).ToArray();
                for (var t = b.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
                messages[(b.GetType(), message)] = method;
            }
            if (method == null) return;
            try { if (method.Invoke(b, args) is IEnumerator routine && b is MonoBehaviour m) m.StartCoroutine(routine); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>
        /// Runs a coroutine to its next wait: a yielded IEnumerator runs nested at once, a
        /// Coroutine or AsyncOperation is waited for, anything else waits a frame. It ends with
        /// its behaviour or when it throws.
        /// </summary>
        internal static void Resume(Coroutine c)
        {
            while (!c.done)
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
                if (c.waiting is Coroutine other && !other.done || c.waiting is AsyncOperation operation && !operation.isDone) return;
                c.waiting = null;
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); c.done = c.stack.Count == 0; continue; }
                if (top.Current is IEnumerator nested) c.stack.Push(nested);
                else if (top.Current is Coroutine or AsyncOperation) c.waiting = top.Current;
                else { c.resumeFrame = Time.frameCount + 1; return; }
            }
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) g.transform.ActiveChanged(false);
                Dispose(g);
                if (g.transform.parent != null) g.transform.parent.children.Remove(g.transform); else roots.Remove(g);
            }
            else if (o is Component c and not Transform)
            {
                if (c is Behaviour b && b.awoken) { b.Enable(false); Send(b, "OnDestroy"); }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Dispose(GameObject g)
        {
            foreach (var child in g.transform.children.ToArray()) Dispose(child.gameObject);
            foreach (var b in g.components.OfType<Behaviour>().ToArray()) if (b.awoken) Send(b, "OnDestroy");
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
        }

        /// <summary>
        /// The enabled graphics under a canvas, in the order they are drawn: by canvas sorting
        /// order (a root canvas or an overriding one sets it), then by hierarchy.
        /// </summary>
        public static List<(int layer, Graphic graphic)> DrawOrder()
        {
            var found = new List<(int order, Graphic graphic)>();
            void Walk(Transform t, int order, bool underCanvas)
            {
                if (!t.gameObject.activeSelf) return;
                var canvas = t.gameObject.GetComponent<Canvas>();
                if (canvas && canvas.enabled) { if (!underCanvas || canvas.overrideSorting) order = canvas.sortingOrder; underCanvas = true; }
                if (underCanvas) foreach (var g in t.gameObject.components.OfType<Graphic>()) if (g.enabled) found.Add((order, g));
                foreach (var child in t.children.ToArray()) Walk(child, order, underCanvas);
            }
            foreach (var root in roots.ToArray()) Walk(root.transform, 0, false);
            return found.Select((item, index) => (item, index)).OrderBy(p => p.item.order).ThenBy(p => p.index).Select(p => p.item).ToList();
        }

        /// <summary>
        /// The topmost raycast target under a screen point whose canvas has a raycaster, as
        /// Unity's GraphicRaycaster picks it.
        /// </summary>
        internal static GameObject Raycast(Vector2 point)
        {
            var order = DrawOrder();
            for (int i = order.Count - 1; i >= 0; i--)
            {
                var g = order[i].graphic;
                if (g.raycastTarget && g.canvas.GetComponent<GraphicRaycaster>() is { enabled: true } && Inside(g.rectTransform, point) && !Clipped(g.transform, point)
                    && !Ancestors(g.transform).SelectMany(t => t.gameObject.components.OfType<CanvasGroup>()).Any(group => group.enabled && !group.blocksRaycasts))
                    return g.gameObject;
            }
            return null;
        }

        static IEnumerable<Transform> Ancestors(Transform t) { for (; t != null; t = t.parent) yield return t; }
        static bool Masks(Transform t) => t.GetComponent<RectMask2D>() is { enabled: true } || t.GetComponent<Mask>() is { enabled: true };
        static bool Inside(RectTransform r, Vector2 p) => r.rect.Contains(r.InverseTransformPoint(p));
        static bool Clipped(Transform t, Vector2 p) => Ancestors(t.parent).Any(a => Masks(a) && !Inside((RectTransform)a, p));

        /// <summary>
        /// The part of the screen a rect covers, cut by the masks above it.
        /// </summary>
        public static Rect ScreenRect(RectTransform r)
        {
            Rect Box(RectTransform t)
            {
                var c = new Vector3[4]; t.GetWorldCorners(c);
                float x0 = c.Min(v => v.x), y0 = c.Min(v => v.y), x1 = c.Max(v => v.x), y1 = c.Max(v => v.y);
                return new Rect(x0, y0, x1 - x0, y1 - y0);
            }
            Rect Cut(Rect a, Rect b) { float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin); return new Rect(x0, y0, Math.Max(0, Math.Min(a.xMax, b.xMax) - x0), Math.Max(0, Math.Min(a.yMax, b.yMax) - y0)); }
            var box = Cut(Box(r), new Rect(0, 0, width, height));
            foreach (var a in Ancestors(r.parent)) if (Masks(a)) box = Cut(box, Box((RectTransform)a));
            return box;
        }

        /// <summary>
        /// Whether a graphic shows: enabled under active objects, not faded out by its colour
        /// (unless ignored) or its canvas groups, not a hidden mask graphic, and on the screen.
        /// </summary>
        public static bool Visible(Graphic g, bool ignoreColor = false)
        {
            if (!g || !g.isActiveAndEnabled || !g.canvas) return false;
            float alpha = ignoreColor ? 1 : g.color.a;
            foreach (var group in Ancestors(g.transform).SelectMany(t => t.gameObject.components.OfType<CanvasGroup>())) if (group.enabled) alpha *= group.alpha;
            if (alpha <= .01f || g.GetComponent<Mask>() is { enabled: true, showMaskGraphic: false } && !ignoreColor) return false;
            var box = ScreenRect(g.rectTransform);
            return box.width > 0 && box.height > 0;
        }
    }
}
