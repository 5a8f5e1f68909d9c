// Stand-in for the Unity player's loop: boots the first scene, steps frames (messages, coroutines, Invoke, main-thread work).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class UnityPlayerLoop
    {
        internal sealed class Timer
        {
            public readonly MonoBehaviour Owner; public readonly string Method; public readonly Action Action;
            public float At; public readonly float Rate;
            public Timer(MonoBehaviour owner, string method, float delay, float rate) { Owner = owner; Method = method; At = Time.time + delay; Rate = rate; }
            public Timer(Action action, float delay) { Action = action; At = Time.time + delay; Rate = -1f; }
        }

        internal static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();
        internal static readonly List<Timer> s_Timers = new List<Timer>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static double s_LastFrame;
        private static SynchronizationContext s_PreviousContext;

        public static Assembly GameAssembly { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static int MainThreadId { get; private set; }
        internal static float RealTime => (float)s_Clock.Elapsed.TotalSeconds;

        #region Boot
        // Installs the main-thread context, runs the game's BeforeSceneLoad methods and loads scene 0 from the given roots.
        // scenes: further scenes by name (build index 1, 2, ... in order), each with its root components;
        // with: components to add to default objects by path (e.g. "App/m_SlidePrefab" => ["SlideView"]);
        // set: field values the scenes hold (e.g. "App/m_Search.m_Holder=App/m_Content", see SceneBuilder.Set).
        public static void Boot(Assembly game, IList<string> rootComponents, IList<KeyValuePair<string, string[]>> scenes = null, IDictionary<string, string[]> with = null, IList<string> set = null)
        {
            GameAssembly = game;
            QuitRequested = false;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_PreviousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new UnitySynchronizationContext());
            SceneBuilder.Setup(rootComponents, scenes, with, set);
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            s_LastFrame = s_Clock.Elapsed.TotalSeconds;
            SceneManagement.SceneManager.Load(0);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializers(RuntimeInitializeLoadType when)
        {
            foreach (var m in GameAssembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
                if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && a.loadType == when)
                    m.Invoke(null, null);
        }

        // Destroys every object and clears the loop's state (tests boot again after it).
        public static void Shutdown()
        {
            // Scripts awaiting in OnDestroy resume on the main thread after every object is gone, not on a pool thread meanwhile.
            if (!(SynchronizationContext.Current is UnitySynchronizationContext)) SynchronizationContext.SetSynchronizationContext(new UnitySynchronizationContext());
            foreach (var mb in s_Live.ToArray()) mb.Call("OnApplicationQuit");
            // The scene's objects go first, then those kept across scenes (DontDestroyOnLoad).
            foreach (var go in GameObject.s_All.Where(g => g.transform.parent == null).OrderBy(g => g.m_Scene == SceneManagement.SceneManager.DontDestroyScene).ToArray()) go.DestroyGameObject();
            s_Live.Clear(); s_Timers.Clear(); s_Coroutines.Clear(); s_DestroyQueue.Clear();
            if (SynchronizationContext.Current is UnitySynchronizationContext) SynchronizationContext.SetSynchronizationContext(s_PreviousContext);
            try { MainThread.RunPending(); } catch (Exception ex) { Debug.LogException(ex); }
        }

        public static Type FindComponentType(string name) =>
            (GameAssembly?.GetTypes() ?? Type.EmptyTypes).Concat(typeof(UnityPlayerLoop).Assembly.GetTypes())
                .Concat((GameAssembly?.GetReferencedAssemblies() ?? new AssemblyName[0]).Where(a => a.Name == "Plugins").SelectMany(a => Assembly.Load(a).GetTypes())) // the plug-ins' components
                .FirstOrDefault(t => typeof(Component).IsAssignableFrom(t) && (t.FullName == name || t.Name == name));
        #endregion

        #region Frames
        public static void RunFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            Time.Advance((float)Math.Min(now - s_LastFrame, Time.maximumDeltaTime));
            s_LastFrame = now;
            Input.NextFrame();
            try { MainThread.RunPending(); } catch (Exception ex) { Debug.LogException(ex); }
            foreach (var mb in s_Live.ToArray())
                if (mb.m_Live && !mb.m_Started) { mb.m_Started = true; mb.Call("Start"); }
            foreach (var mb in s_Live.ToArray()) if (mb.m_Live && mb.m_Started) mb.Call("Update");
            ResumeCoroutines(false);
            foreach (var t in s_Timers.Where(t => Time.time >= t.At).ToArray())
            {
                if (t.Rate > 0f) t.At += t.Rate; else s_Timers.Remove(t);
                if (t.Action != null) t.Action();
                else if (t.Owner) { if (!t.Owner.Call(t.Method)) Debug.LogError($"Trying to Invoke method: {t.Owner.GetType().Name}.{t.Method} couldn't be called."); }
                else s_Timers.Remove(t);
            }
            foreach (var mb in s_Live.ToArray()) if (mb.m_Live && mb.m_Started) mb.Call("LateUpdate");
            SceneManagement.SceneManager.LoadPending();
            ResumeCoroutines(true);
            foreach (var o in s_DestroyQueue.ToArray()) Object.DestroyNow(o);
            s_DestroyQueue.Clear();
            if (QuitRequested) Shutdown();
        }

        // Runs n frames at the player's pace (about 60 a second, real time).
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) { RunFrame(); Thread.Sleep(16); }
        }

        // Runs frames until the condition holds (true) or the timeout in real seconds passes (false).
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var end = RealTime + timeoutSeconds;
            while (!condition())
            {
                if (RealTime > end) return false;
                RunFrame();
                Thread.Sleep(16);
            }
            return true;
        }

        // The player's main loop: frames until Application.Quit (or quitRequested from outside).
        public static void Run(Func<bool> stop = null)
        {
            do { RunFrame(); Thread.Sleep(16); } while (!QuitRequested && !(stop?.Invoke() ?? false));
            if (QuitRequested) Shutdown();
        }
        #endregion

        #region Coroutines, timers, destroy
        internal static Coroutine StartCoroutine(IEnumerator routine, MonoBehaviour owner)
        {
            // A null routine gives null in this stub; Unity's MonoBehaviour.StartCoroutine throws
            // a NullReferenceException for it.
            if (routine == null) return null;
            var c = new Coroutine(routine, owner);
            s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in s_Coroutines.ToArray()) if (c.CanResume(endOfFrame)) c.Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in s_Coroutines) if (match(c)) c.m_Done = true;
        }
        internal static void StopCoroutinesOf(MonoBehaviour mb) => StopCoroutines(c => c.m_Owner == mb);
        internal static void StopCoroutinesOf(GameObject go) => StopCoroutines(c => c.m_Owner != null && c.m_Owner.gameObject == go);

        internal static void AddTimer(Timer t) => s_Timers.Add(t);
        internal static void Schedule(float delay, Action action) => s_Timers.Add(new Timer(action, delay));
        internal static void QueueDestroy(Object o) => s_DestroyQueue.Add(o);
        #endregion
    }

    // Unity resumes awaits on the main thread: posts go to the queue the loop drains every frame, and run in this context
    // (an async method started there resumes and reports its exceptions there, also after the player has shut down).
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() =>
        {
            var previous = Current;
            SetSynchronizationContext(this);
            try { d(state); } catch (Exception ex) { Debug.LogException(ex); } finally { SetSynchronizationContext(previous); }
        });
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == UnityPlayerLoop.MainThreadId) { d(state); return; }
            using var done = new ManualResetEventSlim();
            MainThread.Post(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
    }
}
