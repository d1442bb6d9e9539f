// Stand-in for Unity's player loop: object registry, lifecycle messages, the frame loop (stand-in-only API for host/ and tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        static readonly List<GameObject> deferred = new List<GameObject>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly LoopContext context = new LoopContext();
        static int building, awakening;
        static float fixedAccumulator;

        public static event Action onReset;
        public static event Action onFixedStep;
        public static event Action onBeforeUpdate;
        public static event Action onEndOfFrame;
        public static bool isBuilding => building > 0 || awakening > 0;
        public static float frameStep = 1f / 60f;

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (building > 0) deferred.Add(go);
        }
        internal static bool IsDeferred(GameObject go) => building > 0 && (deferred.Contains(go) || deferred.Contains(go.transform.root.gameObject));

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.destroyed && !g.IsAsset && !IsDeferred(g)).ToArray();

        // Builds objects as a scene file would load them: fields are set before Awake/OnEnable run.
        public static void Build(Action build)
        {
            EnsureContext();
            building++;
            try { build(); }
            finally
            {
                building--;
                if (building == 0) AwakenDeferred();
            }
        }
        static void AwakenDeferred()
        {
            awakening++;
            try
            {
                while (deferred.Count > 0)
                {
                    var list = deferred.ToArray();
                    deferred.Clear();
                    foreach (var go in list)
                        if (!go.destroyed && !go.IsAsset) AwakenHierarchy(go);
                }
            }
            finally { awakening--; }
        }

        // Marks a hierarchy as a prefab asset: never awake, updated or found; Instantiate makes live copies.
        public static void MakePrefab(GameObject go) => go.isPrefab = true;

        internal static void AwakenHierarchy(GameObject root)
        {
            foreach (var g in root.SelfAndDescendants(false).ToArray())
                foreach (var c in g.components.ToArray()) Awaken(c);
        }
        internal static void Awaken(Component c)
        {
            if (c.destroyed || !c.go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !c.isOn && !c.destroyed)
            {
                c.isOn = true;
                Send(c, "OnEnable");
            }
        }
        static void TurnOff(Component c)
        {
            if (!c.isOn) return;
            c.isOn = false;
            Send(c, "OnDisable");
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var g in go.SelfAndDescendants(true).ToArray())
                foreach (var c in g.components.ToArray())
                {
                    if (nowActive) Awaken(c);
                    else TurnOff(c);
                }
        }
        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || !b.go.IsLive || !b.go.activeInHierarchy) return;
            if (b.enabled) Awaken(b); else TurnOff(b);
        }

        public static void Send(Object target, string message, params object[] args)
        {
            var m = FindMessage(target.GetType(), message, args.Length);
            if (m == null) return;
            try { m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        internal static MethodInfo FindMessage(Type type, string message, int argc)
        {
            if (messageCache.TryGetValue((type, message, argc), out var mi)) return mi;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == message && (x.GetParameters().Length == argc || x.GetParameters().Length == 0) && !x.IsAbstract);
                if (mi != null) break;
            }
            return messageCache[(type, message, argc)] = mi;
        }

        static IEnumerable<Behaviour> Running()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || go.IsAsset || !go.activeInHierarchy || deferred.Contains(go)) continue;
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && b.isOn && !b.destroyed) yield return b;
            }
        }
        static void Call(string message)
        {
            foreach (var b in Running())
                if (b.isOn && !b.destroyed) Send(b, message);
        }

        // Runs one frame: Start, fixed steps, Update, async continuations, LateUpdate, OnGUI, then destroys.
        public static void RunFrame()
        {
            EnsureContext();
            Time.BeginFrame(frameStep);
            SceneManager.LoadPending();
            onBeforeUpdate?.Invoke();
            foreach (var b in Running())
                if (!b.started && b.isOn) { b.started = true; Send(b, "Start"); }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Call("FixedUpdate");
                onFixedStep?.Invoke();
                Time.inFixedStep = false;
            }
            Call("Update");
            Awaitable.RunDue();
            context.Drain();
            Call("LateUpdate");
            // Runs once per frame, whereas Unity calls OnGUI once for each GUI event, so often
            // several times a frame.
            Call("OnGUI");
            onEndOfFrame?.Invoke();
            ProcessDestroys();
        }
        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            pendingDestroy.Add((obj, Time.time + delay));
        }
        static void ProcessDestroys()
        {
            var due = pendingDestroy.Where(p => p.at <= Time.time + 1e-5f).ToList();
            pendingDestroy.RemoveAll(p => p.at <= Time.time + 1e-5f);
            foreach (var p in due) DestroyNow(p.obj);
        }
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c, true);
                go.destroyed = true;
                go.transform.parentTr?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c, false); c.go.components.Remove(c); }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c, bool withObject)
        {
            if (c.destroyed) return;
            bool live = c.go.IsLive;
            if (live) TurnOff(c);
            if (live && c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
        }

        // Destroys every object (assets too), clears time, input and the stand-ins' statics.
        public static void Reset()
        {
            EnsureContext();
            foreach (var go in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            objects.Clear(); deferred.Clear(); pendingDestroy.Clear();
            ScriptableObject.all.Clear();
            building = 0; awakening = 0; fixedAccumulator = 0;
            Time.ResetClock();
            Random.InitState(1);
            Object.nextId = 0;
            InputSystem.InputSystem.ResetInput();
            Application.ResetApp();
            Awaitable.Clear();
            context.Clear();
            SceneManager.ResetScenes();
            onReset?.Invoke();
        }

        internal static void DestroyScene()
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad && !g.isPrefab).ToArray()) DestroyNow(go);
        }

        static readonly HashSet<Assembly> initialized = new HashSet<Assembly>();
        static void EnsureContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!initialized.Add(asm) || asm.IsDynamic || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
            }
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (queue) queue.Enqueue((d, state)); }
            /// <summary>
            /// Runs the callback at once on the calling thread; Unity's context does that only on
            /// the main thread, and from other threads it queues the callback and waits.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Clear() { lock (queue) queue.Clear(); }
            public void Drain()
            {
                while (true)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (queue) { if (queue.Count == 0) return; item = queue.Dequeue(); }
                    try { item.d(item.s); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
