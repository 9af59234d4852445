// Stand-in for the part of Unity's player that runs a scene: the object registry, the frame loop
// (Start, Update, coroutines, LateUpdate, end-of-frame destruction), the main-thread
// SynchronizationContext and the pointer events of the EventSystem. Not part of Unity's API:
// the player in stubs/Player and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly FrameContext context = new FrameContext();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static float lastFrame;

        /// <summary>Every Debug message, as (kind, text); the player prints them.</summary>
        public static event Action<LogType, string> Logged;
        public static bool QuitRequested { get; internal set; }
        /// <summary>Real seconds since the player started.</summary>
        public static double Elapsed => clock.Elapsed.TotalSeconds;

        /// <summary>Starts an empty scene whose saved data (PlayerPrefs, photos, captures) lives in dataDir.</summary>
        public static void Start(string dataDir, string version)
        {
            Reset();
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = Path.GetFullPath(dataDir);
            Application.dataPath = Path.Combine(Application.persistentDataPath, "Lorvevan_Data");
            Application.version = version;
            PlayerPrefs.Load();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Destroys the whole scene and forgets its state, so that another run can start.</summary>
        public static void Reset()
        {
            foreach (var go in SceneObjects()) if (go.transform.parent == null) DestroyNow(go);
            lock (objects) { objects.Clear(); behaviours.Clear(); }
            coroutines.Clear(); pendingDestroy.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset(); Screen.Reset(); Resources.Reset(); Camera.mainCamera = null;
            EventSystem.current = null;
            while (context.Drain()) { }
        }

        internal static GameObject[] SceneObjects() { lock (objects) return objects.Where(o => !o.destroyed).ToArray(); }
        internal static void Register(GameObject go) { lock (objects) objects.Add(go); }
        internal static void Added(MonoBehaviour b)
        {
            if (b.gameObject.isAsset) return;
            lock (objects) behaviours.Add(b);
            if (b.gameObject.activeInHierarchy) Awake(b);
        }
        internal static void Activated(GameObject go)
        {
            foreach (var b in go.GetComponentsInChildren<MonoBehaviour>()) if (!b.awoken) Awake(b);
        }
        static void Awake(MonoBehaviour b) { b.awoken = true; Messages.Send(b, "Awake"); }

        public static void Log(LogType type, string message) => Logged?.Invoke(type, message);

        /// <summary>One frame: input, pointer events, Start, Update, awaited continuations, coroutines, LateUpdate, destruction.</summary>
        public static void Frame()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.Advance(now - lastFrame);
            lastFrame = now;
            Input.BeginFrame();
            // All pointer events are dispatched here, before any Start or Update, whereas in Unity
            // the EventSystem does this in its own Update among the other scripts.
            EventSystem.current?.Process();
            MonoBehaviour[] live;
            lock (objects) live = behaviours.Where(b => !b.destroyed).ToArray();
            foreach (var b in live)
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Messages.Send(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            foreach (var b in live) if (b.started && !b.destroyed && b.isActiveAndEnabled) Messages.Send(b, "Update");
            context.Drain();
            foreach (var c in coroutines.ToArray()) if (!c.done && Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var b in live) if (b.started && !b.destroyed && b.isActiveAndEnabled) Messages.Send(b, "LateUpdate");
            EndOfFrame();
            Input.EndFrame();
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            lock (objects) { objects.RemoveAll(o => o.destroyed); behaviours.RemoveAll(b => b.destroyed); }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parentTransform?.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (o is Transform t) DestroyNow(t.gameObject);
            else if (o is Component c) { DestroyComponent(c); c.gameObject.components.Remove(c); }
            else o.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b && b.awoken) Messages.Send(b, "OnDestroy");
            c.destroyed = true;
        }

        /// <summary>Instantiate: a deep copy of the object, its children and their components.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = CloneTree(original, original.transform is RectTransform);
            copy.name = original.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            Activated(copy);
            return copy;
        }
        static GameObject CloneTree(GameObject original, bool rect)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(false);
            if (rect) copy.AddComponent<RectTransform>();
            original.transform.CopyTo(copy.transform);
            copy.tag = original.tag; copy.layer = original.layer;
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                // A shallow copy: references to other objects, including ones inside the copied
                // tree, still point at the originals, and reference-type fields such as lists are
                // shared. Unity's Instantiate copies serialized data and remaps references within
                // the copied hierarchy.
                var clone = (Component)CopyFields(c);
                copy.Attach(clone);
                if (clone is MonoBehaviour b) { b.awoken = b.started = false; lock (objects) behaviours.Add(b); }
            }
            foreach (var child in original.transform.children)
                CloneTree(child.gameObject, child is RectTransform).transform.SetParent(copy.transform, false);
            copy.SetActive(original.activeSelf);
            return copy;
        }
        static object CopyFields(object source) =>
            typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(source, null);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            if (routine == null) { c.done = true; return c; }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c)
        {
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
            switch (c.wait)
            {
                case null: return Time.frameCount > c.waitFrame;
                case WaitForSeconds _: return Time.time >= c.waitUntil;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case IEnumerator custom: return !custom.MoveNext();
                default: return true;
            }
        }

        /// <summary>Runs a coroutine until its next yield; nested enumerators run in line.</summary>
        static void Step(Coroutine c)
        {
            c.wait = null;
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case null: c.waitFrame = Time.frameCount; return;
                    case CustomYieldInstruction custom: if (custom.keepWaiting) { c.wait = custom; return; } continue;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case Coroutine other: if (other.done) continue; c.wait = other; return;
                    case WaitForSeconds w: c.wait = w; c.waitUntil = Time.time + w.seconds; return;
                    case AsyncOperation op: if (op.isDone) continue; c.wait = op; return;
                    // Any other yielded value, such as WaitForEndOfFrame or WaitForFixedUpdate,
                    // resumes after the next frame's Update. Unity resumes those at the end of the
                    // frame or after physics.
                    default: c.waitFrame = Time.frameCount; return;
                }
            }
        }

        /// <summary>The GameObject of the topmost graphic that takes the pointer at a screen point.</summary>
        public static GameObject Raycast(Vector2 screen) => EventSystem.Raycast(screen);
        public static Vector2 ScreenCenter(RectTransform rect) => rect.ScreenCenter;
        public static bool Covers(RectTransform rect, Vector2 screen) => rect.Contains(screen);

        /// <summary>Whether a UI element can be seen: active, not faded out, its centre on the screen and inside its masks.</summary>
        public static bool Visible(RectTransform rect)
        {
            if (!rect.gameObject.activeInHierarchy) return false;
            var center = rect.ScreenCenter;
            if (center.x < 0 || center.y < 0 || center.x > Screen.width || center.y > Screen.height) return false;
            for (var t = rect.parent; t != null; t = t.parent)
            {
                if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0)) return false;
                if (t is RectTransform r && EventSystem.Clips(t) && !r.Contains(center)) return false;
            }
            return true;
        }

        /// <summary>The main thread's SynchronizationContext: await continuations run in the frame loop, as in Unity.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
            /// <summary>
            /// Runs the callback at once on whatever thread calls it. Unity's context, called off
            /// the main thread, queues it and blocks until the main thread has run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;
            internal bool Drain()
            {
                bool any = false;
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var work); n--)
                {
                    any = true;
                    try { work.Item1(work.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return any;
            }
        }
    }
}
