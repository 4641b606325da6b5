// Stand-in for the Unity engine: the player loop (EngineHost), Time, and the world of live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Drives the stand-in engine: the host (the example or a test) calls Frame/Run/RunUntil.
    public static class EngineHost
    {
        static string s_resourcesPath, s_persistentPath;

        // Folder read by Resources (default: the nearest folder holding Resources/, walking up from the program, then from the working folder).
        public static string ResourcesPath
        {
            get
            {
                if (s_resourcesPath == null)
                {
                    foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                        for (DirectoryInfo d = new DirectoryInfo(start); d != null && s_resourcesPath == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Resources"))) s_resourcesPath = Path.Combine(d.FullName, "Resources");
                    s_resourcesPath ??= Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return s_resourcesPath;
            }
            set { s_resourcesPath = value; Resources.ClearCache(); }
        }
        // Application.persistentDataPath (created on first use).
        public static string PersistentDataPath
        {
            get => s_persistentPath ??= Path.Combine(AppContext.BaseDirectory, "PersistentData");
            set { s_persistentPath = value; PlayerPrefs.Clear(); }
        }
        // Seconds of game time per frame.
        public static float FixedStep { get; set; } = 1f / 30f;
        // Set by Application.Quit.
        public static bool QuitRequested { get; set; }
        // True while no WWW request is in flight.
        public static bool NetworkIdle => !WWW.AnyInFlight;

        // Destroys the whole world and clears scenes, time, PlayerPrefs cache and the quit flag.
        public static void Reset() => World.Reset();
        // Runs one frame.
        public static void Frame() => World.Frame();
        // Runs frames until `seconds` of unscaled game time passed or quit was requested.
        public static void Run(float seconds)
        {
            double end = World.s_realtime + seconds - 1e-6;
            while (World.s_realtime < end && !QuitRequested) World.Frame();
        }
        // Runs frames until cond() is true, maxSeconds of unscaled game time passed or quit was requested; returns cond().
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            double end = World.s_realtime + maxSeconds - 1e-6;
            while (!cond() && World.s_realtime < end && !QuitRequested) World.Frame();
            return cond();
        }
        // Sends OnApplicationPause(paused) to every live behaviour.
        public static void Pause(bool paused) => World.Broadcast("OnApplicationPause", paused);
        // Sends OnApplicationFocus(focused) to every live behaviour.
        public static void Focus(bool focused) => World.Broadcast("OnApplicationFocus", focused);
        // Sends OnApplicationQuit to every live behaviour and sets QuitRequested.
        public static void Quit()
        {
            QuitRequested = true;
            World.SendQuit();
        }
    }

    public static class Time
    {
        public static float time => (float)(World.s_inFixed ? World.s_fixedTime : World.s_time);
        public static float deltaTime => World.s_inFixed ? fixedDeltaTime : World.s_delta;
        public static float unscaledDeltaTime => World.s_unscaledDelta;
        public static float unscaledTime => (float)World.s_realtime;
        public static float fixedTime => (float)World.s_fixedTime;
        /// <summary>
        /// Advances by EngineHost.FixedStep on each frame in World.Frame, so it is simulated time,
        /// unlike Unity, where realtimeSinceStartup follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => (float)World.s_realtime;
        public static float timeSinceLevelLoad => (float)(World.s_time - World.s_levelLoadTime);
        public static int frameCount => World.s_frame;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    // The live world: scene objects, lifecycle calls, coroutines, invokes, destroys.
    internal static class World
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Component> s_components = new List<Component>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
        internal static readonly List<Action> s_nextFrame = new List<Action>();
        static readonly List<(Object obj, double time)> s_destroy = new List<(Object, double)>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static double s_time, s_fixedTime, s_realtime, s_levelLoadTime;
        internal static float s_delta, s_unscaledDelta;
        internal static int s_frame;
        internal static bool s_inFixed, s_quitSent;

        class InvokeEntry { public MonoBehaviour owner; public string method; public double due; public float rate; }

        // ---------- objects ----------
        internal static void AddObject(GameObject go) => s_objects.Add(go);

        internal static IEnumerable<GameObject> ActiveObjects() => s_objects.ToArray().Where(g => !g.m_destroyed && g.activeInHierarchy);

        // Scene objects of a type on active GameObjects (disabled behaviours too), as FindObjectsOfType.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return ActiveObjects();
            return s_components.ToArray().Where(c => !c.m_destroyed && type.IsInstanceOfType(c) && c.m_gameObject.activeInHierarchy);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.m_gameObject.m_inScene) return;
            s_components.Add(c);
            Refresh(c);
        }

        // Brings a component's lifecycle state in line with its object's active state and its enabled flag.
        internal static void Refresh(Component c)
        {
            GameObject go = c.m_gameObject;
            if (c.m_destroyed || go == null || !go.m_inScene) return;
            if (go.Live && !c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, "Awake");
                if (c.m_destroyed || go.m_destroyed) return;
            }
            bool live = go.Live;
            bool enable = live && c.m_awoken && (!(c is Behaviour b) || b.m_enabled);
            if (enable && !c.m_onEnabled) { c.m_onEnabled = true; Call(c, "OnEnable"); }
            else if (!enable && c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
            if (!live && c is MonoBehaviour mb) StopCoroutines(mb, co => true);
        }

        internal static void RefreshTree(GameObject go)
        {
            if (!go.m_inScene) return;
            foreach (GameObject g in go.SelfAndDescendants(true).ToArray())
                foreach (Component c in g.m_components.ToArray()) Refresh(c);
        }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out MethodInfo mi)) return mi;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
                if (mi != null) break;
            }
            s_methods[key] = mi;
            return mi;
        }

        // Calls a message method (any visibility) like the engine does; exceptions are logged and the frame goes on.
        internal static bool Call(Object target, string name, params object[] args)
        {
            MethodInfo mi = FindMethod(target.GetType(), name, args.Length);
            if (mi == null && args.Length > 0) { mi = FindMethod(target.GetType(), name, 0); args = Array.Empty<object>(); }
            if (mi == null) return false;
            try
            {
                object r = mi.Invoke(target, args.Length == 0 ? null : args);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            return true;
        }

        internal static bool CallMessage(Component c, string name, object value) =>
            value == null ? Call(c, name) || Call(c, name, new object[] { null }) : Call(c, name, value);

        internal static void Broadcast(string name, params object[] args)
        {
            foreach (Component c in s_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed && c.m_gameObject.Live) Call(c, name, args);
        }

        internal static void SendQuit()
        {
            if (s_quitSent) return;
            s_quitSent = true;
            Broadcast("OnApplicationQuit");
        }

        // ---------- frame loop ----------
        internal static void Frame()
        {
            WWW.WaitForIO((int)(EngineHost.FixedStep * 1000f));
            SceneManager.ApplyPending();

            s_frame++;
            // Every frame lasts exactly FixedStep, so unscaledDeltaTime is constant (1/30 s by
            // default) rather than measured as in Unity.
            s_unscaledDelta = EngineHost.FixedStep;
            s_delta = EngineHost.FixedStep * Time.timeScale;
            s_time += s_delta;
            s_realtime += s_unscaledDelta;

            foreach (Action a in s_nextFrame.ToArray()) { s_nextFrame.Remove(a); Safe(a); }
            foreach (AsyncOperation op in s_operations.ToArray()) if (op.TryComplete()) s_operations.Remove(op);

            RunStarts();
            // Unlike Unity, no maximumDeltaTime cap limits these catch-up steps. With FixedStep
            // 1/30 and fixedDeltaTime 0.02, the first frame reaches time 0.0333 and runs one
            // FixedUpdate (to 0.02), and the second reaches 0.0667 and runs two (to 0.04 and
            // 0.06).
            while (Time.fixedDeltaTime > 0f && s_fixedTime + Time.fixedDeltaTime <= s_time + 1e-6)
            {
                s_fixedTime += Time.fixedDeltaTime;
                s_inFixed = true;
                try
                {
                    Each("FixedUpdate");
                    StepCoroutines(co => co.m_wait is WaitForFixedUpdate && co.m_yieldFrame < s_frame);
                }
                finally { s_inFixed = false; }
            }
            Each("Update");
            RunInvokes();
            StepCoroutines(NormalReady);
            Each("LateUpdate");
            StepCoroutines(co => co.m_wait is WaitForEndOfFrame);
            RunDestroys();
            if (EngineHost.QuitRequested) SendQuit();
        }

        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                Component[] pending = s_components.Where(c => c.m_onEnabled && !c.m_started && !c.m_destroyed).ToArray();
                if (pending.Length == 0) return;
                foreach (Component c in pending)
                    if (c.m_onEnabled && !c.m_started && !c.m_destroyed) { c.m_started = true; Call(c, "Start"); }
            }
        }

        static void Each(string message)
        {
            foreach (Component c in s_components.ToArray())
                if (c.m_onEnabled && c.m_started && !c.m_destroyed) Call(c, message);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                if (co.m_done) return;
                if (co.m_stack.Count == 0) { co.m_done = true; s_coroutines.Remove(co); return; }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.m_done = true; s_coroutines.Remove(co); return; }
                if (co.m_done) return;
                if (!moved) { co.m_stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_wait = y;
                co.m_yieldFrame = s_frame;
                if (y is WaitForSeconds w) co.m_readyTime = s_time + w.m_Seconds;
                return;
            }
        }

        static bool NormalReady(Coroutine co)
        {
            if (co.m_yieldFrame >= s_frame) return false;
            switch (co.m_wait)
            {
                case WaitForSeconds _: return s_time >= co.m_readyTime - 1e-5;
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case Coroutine other: return other.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void StepCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (!co.m_done && ready(co)) Step(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (co.m_owner == (object)owner && which(co)) { co.m_done = true; s_coroutines.Remove(co); }
        }

        // ---------- invokes ----------
        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate) =>
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = s_time + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            s_invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i)) continue;
                if (i.owner.m_destroyed) { s_invokes.Remove(i); continue; }
                if (s_time < i.due - 1e-5) continue;
                if (i.rate > 0f) i.due += i.rate; else s_invokes.Remove(i);
                if (!Call(i.owner, i.method)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---------- destroy ----------
        internal static void ScheduleDestroy(Object obj, float t) => s_destroy.Add((obj, s_time + t));

        static void RunDestroys()
        {
            foreach (var d in s_destroy.ToArray())
                if (s_time >= d.time - 1e-5) { s_destroy.Remove(d); if (!d.obj.m_destroyed) DestroyNow(d.obj); }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c:
                    if (c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
                    if (c.m_awoken) Call(c, "OnDestroy");
                    Kill(c);
                    c.m_gameObject?.m_components.Remove(c);
                    break;
                // Only flags the object, so a destroyed ScriptableObject gets no OnDisable or
                // OnDestroy here, unlike Unity, which sends both.
                default: obj.m_destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            GameObject[] all = go.SelfAndDescendants(true).ToArray();
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                    if (c.m_onEnabled) { c.m_onEnabled = false; Call(c, "OnDisable"); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_components.ToArray())
                    if (c.m_awoken && !c.m_destroyed) Call(c, "OnDestroy");
            go.m_transform.m_parent?.m_children.Remove(go.m_transform);
            go.m_transform.m_parent = null;
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components) Kill(c);
                g.m_destroyed = true;
                s_objects.Remove(g);
            }
        }

        static void Kill(Component c)
        {
            c.m_destroyed = true;
            s_components.Remove(c);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, co => true);
                s_invokes.RemoveAll(i => i.owner == (object)mb);
            }
        }

        // Single scene load: destroys every root not kept with DontDestroyOnLoad.
        internal static void DestroySceneRoots()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroy) DestroyGameObject(go);
            s_levelLoadTime = s_time;
        }

        // ---------- reset ----------
        internal static void Reset()
        {
            // Objects made by OnDestroy handlers go too.
            for (int pass = 0; pass < 5 && s_objects.Count > 0; pass++)
                foreach (GameObject go in s_objects.ToArray())
                    if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyGameObject(go);
            foreach (GameObject go in s_objects) go.m_destroyed = true;
            s_objects.Clear(); s_components.Clear(); s_coroutines.Clear(); s_operations.Clear(); s_nextFrame.Clear();
            s_destroy.Clear(); s_invokes.Clear();
            s_time = s_fixedTime = s_realtime = s_levelLoadTime = 0; s_delta = s_unscaledDelta = 0f; s_frame = 0;
            s_inFixed = false; s_quitSent = false;
            Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f;
            EngineHost.QuitRequested = false;
            SceneManager.Reset();
            Resources.ClearCache();
            PlayerPrefs.Clear();
        }
    }
}
