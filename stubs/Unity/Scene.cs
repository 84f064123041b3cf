// Stand-in of Unity's player loop and its small services (UnityEngine): the scene's objects, the
// frame (Start, FixedUpdate with physics, Update, awaited continuations, coroutines, destruction),
// Time, Application, Debug and Resources. Host is for the program that runs the loop, not Unity API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static List<GameObject> objects = new();
        internal static List<Object> pendingDestroy = new();
        internal static List<Coroutine> coroutines = new();
        internal static FrameContext context = new();
        internal static float fixedAccumulator;

        /// <summary>Runs one step of a coroutine; false once it has ended.</summary>
        internal static bool Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) return false;
                // Only WaitForSeconds delays the next step. Any other yielded value, such as a
                // nested coroutine or WaitForFixedUpdate, resumes the routine next frame, where
                // Unity would wait for it.
                if (c.routine.Current is WaitForSeconds wait) c.resumeAt = Time.time + wait.seconds;
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        internal static IEnumerable<Behaviour> Behaviours() =>
            objects.ToList().SelectMany(g => g.components.ToList()).OfType<Behaviour>();
    }

    /// <summary>Awaits resume on the frame thread: what is posted waits for the next drain.</summary>
    internal class FrameContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);

        internal void Drain()
        {
            for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    /// <summary>For the host program only (the player or a test): not Unity API.</summary>
    public static class Host
    {
        public static bool HasQuit { get; internal set; }

        /// <summary>UnityWebRequests sent and not yet answered.</summary>
        public static int RequestsInFlight => requestsInFlight;
        internal static int requestsInFlight;

        /// <summary>Runs the assembly's [RuntimeInitializeOnLoadMethod] methods on the frame thread.</summary>
        public static void RunStartMethods(Assembly assembly)
        {
            var methods = assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null);
            OnFrameThread(() => { foreach (MethodInfo m in methods) m.Invoke(null, null); });
        }

        public static void Frame() => OnFrameThread(RunFrame);

        /// <summary>Runs what the host does between frames as if on the frame thread, so its awaits resume there.</summary>
        public static void OnFrameThread(Action action)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Scene.context);
            try { action(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static void RunFrame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            foreach (Behaviour b in Scene.Behaviours().Where(b => b.isActiveAndEnabled && !b.started))
            {
                b.started = true;
                b.Send("Start");
            }
            for (Scene.fixedAccumulator += Time.deltaTime; Scene.fixedAccumulator >= Time.fixedDeltaTime; Scene.fixedAccumulator -= Time.fixedDeltaTime)
            {
                foreach (Behaviour b in Scene.Behaviours().Where(b => b.isActiveAndEnabled && b.started)) b.Send("FixedUpdate");
                Physics.Simulate();
            }
            foreach (Behaviour b in Scene.Behaviours().Where(b => b.isActiveAndEnabled && b.started)) b.Send("Update");
            Scene.context.Drain();
            foreach (Coroutine c in Scene.coroutines.ToList())
            {
                if (c.owner == null || !c.owner.isActiveAndEnabled) Scene.coroutines.Remove(c);
                else if (Time.time >= c.resumeAt && !Scene.Step(c)) Scene.coroutines.Remove(c);
            }
            DestroyPending();
            Mouse.current.EndFrame();
        }

        static void DestroyPending()
        {
            foreach (Object obj in Scene.pendingDestroy.ToList())
            {
                var gameObjects = obj is GameObject g ? g.transform.SelfAndDescendants().Select(t => t.gameObject).ToList() : new List<GameObject>();
                var components = obj is Component c ? new List<Component> { c } : gameObjects.SelectMany(o => o.components).ToList();
                foreach (Component c2 in components)
                {
                    if (c2 is Behaviour b) { b.Deactivate(); b.Send("OnDestroy"); }
                    c2.destroyed = true;
                    if (obj is Component) c2.gameObject.components.Remove(c2);
                }
                foreach (GameObject o in gameObjects) { o.destroyed = true; Scene.objects.Remove(o); }
                if (obj is GameObject root) root.transform._parent?.children.Remove(root.transform);
            }
            Scene.pendingDestroy.Clear();
        }

        /// <summary>Destroys every object and forgets pending work, so the next scene starts fresh.</summary>
        public static void ClearScene()
        {
            OnFrameThread(() =>
            {
                Scene.pendingDestroy.AddRange(Scene.objects.Where(o => o.transform.parent is null));
                DestroyPending();
            });
            Scene.objects.Clear();
            Scene.coroutines.Clear();
            Scene.context = new FrameContext();
            Mouse.current = new Mouse();
            Keyboard.current = new Keyboard();
            HasQuit = false;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// A fixed 1/60 s per frame, unlike Unity's measured frame time. Against the 0.02 s fixed
        /// step this gives one FixedUpdate in most frames and none in about one frame of six.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;

        /// <summary>Asks the wantsToQuit handlers first; one that returns false cancels this quit.</summary>
        public static void Quit()
        {
            foreach (Func<bool> handler in wantsToQuit?.GetInvocationList() ?? Array.Empty<Delegate>())
                if (!handler()) return;
            // Only sets the flag for the host: nothing shuts down and no OnApplicationQuit is
            // sent, unlike Unity.
            Host.HasQuit = true;
        }

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : $"{type}: {message}");
            // The stack trace argument is always empty here, while Unity fills it in for errors
            // and exceptions.
            logMessageReceivedThreaded?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.ToString(), LogType.Exception);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Loads Resources/PATH.* from beside the program.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            // Only text assets are made, so any other T, such as Texture2D, gives null, whereas
            // Unity loads the asset as that type.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }
}
