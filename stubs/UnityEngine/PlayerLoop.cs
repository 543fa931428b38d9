// Stand-in for Unity's engine: the player loop, time, coroutines and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // For the host: steps frames on the calling thread, about 60 a second in real time.
    public static class PlayerLoop
    {
        const double FrameSeconds = 1.0 / 60, MaxDeltaTime = 1.0 / 3;
        static readonly LoopContext context = new LoopContext();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();
        static int frame;

        public static void Run(float seconds) => RunUntil(() => false, seconds);

        // Runs at least one frame; stops once done() holds after a frame or `seconds` of game
        // time have passed. Game time only passes while frames run, not between calls.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            var clock = Stopwatch.StartNew();
            double last = 0, end = Time.now + seconds;
            while (true)
            {
                Frame();
                double wait = last + FrameSeconds - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                double now = clock.Elapsed.TotalSeconds;
                Time.Advance(Math.Min(now - last, MaxDeltaTime));
                last = now;
                if (done()) return true;
                if (Time.now >= end) return false;
            }
        }

        static void Frame()
        {
            frame++;
            SynchronizationContext.SetSynchronizationContext(context);
            context.RunPending();

            var behaviours = new List<MonoBehaviour>();
            foreach (var go in GameObject.All())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour mb) behaviours.Add(mb);
            foreach (var b in behaviours)
                if (!b.started && Live(b)) { b.started = true; Send(b, 0); }
            foreach (var b in behaviours)
                if (b.started && Live(b)) Send(b, 1);

            foreach (var co in coroutines.ToArray())
            {
                // Unity also stops a coroutine when its object is deactivated; here only a
                // destroyed owner ends it, so an inactive or disabled owner's coroutines keep
                // stepping.
                if (co.owner.destroyed) coroutines.Remove(co);
                else if (co.frame != frame && Time.now >= co.resumeAt) Step(co);
            }
        }

        static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        // Calls the script's own parameterless Start (0) or Update (1), whatever its access.
        static void Send(MonoBehaviour b, int message)
        {
            // Only Start and Update are sent; Awake, OnEnable, LateUpdate, FixedUpdate and
            // OnDestroy, which Unity also calls, never run here.
            var type = b.GetType();
            if (!messages.TryGetValue(type, out var found))
                messages[type] = found = new[] { Find(type, "Start"), Find(type, "Update") };
            try { found[message]?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        // Runs to the next yield: WaitForSeconds waits by Time.time, anything else one frame.
        static void Step(Coroutine co)
        {
            co.frame = frame;
            try
            {
                if (!co.routine.MoveNext()) { coroutines.Remove(co); return; }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                coroutines.Remove(co);
                return;
            }
            // Yielding another Coroutine only waits one frame here, whereas Unity waits until that
            // coroutine finishes.
            co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.now + w.seconds : 0;
        }

        // Queues posts from any thread; each frame runs those queued before it began.
        sealed class LoopContext : SynchronizationContext
        {
            readonly object gate = new object();
            List<(SendOrPostCallback callback, object state)> queue = new List<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (gate) queue.Add((d, state));
            }

            internal void RunPending()
            {
                List<(SendOrPostCallback callback, object state)> batch;
                lock (gate) { batch = queue; queue = new List<(SendOrPostCallback, object)>(); }
                foreach (var (callback, state) in batch)
                {
                    try { callback(state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal double resumeAt;
        internal int frame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; private set; } = (float)(1.0 / 60);
        internal static void Advance(double dt) { deltaTime = (float)dt; now += dt; }
    }

    // Each call writes one line to standard output.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine($"{exception.GetType().Name}: {exception.Message}");
        /// <summary>
        /// Draws nothing; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }
}
