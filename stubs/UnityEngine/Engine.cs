// Stand-in for the Unity engine: the frame loop, time, input, player preferences and the console.
// Host is not Unity API: it is the plain entry point through which a host program runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
        internal static string sceneToLoad;
        static bool building;
        static List<BoxCollider> boxes;

        // Set by Application.Quit.
        public static bool QuitRequested;

        public static void AddScene(string name, Action build) => scenes[name] = build;

        // Keeps the object out of the scene, for Instantiate to copy: it gets no messages and no Find finds it.
        public static void MakePrefab(GameObject prefab) => prefab.transform.Detach();

        // Down for the next frame only.
        public static void PressKey(KeyCode key) => keysNext.Add(key);
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetButton(string name, bool down) => buttons[name] = down;

        // One frame: Start where due, FixedUpdate and the physics step while time runs, Update, coroutines,
        // OnGUI, the end of the frame, destroys and scene loads.
        public static void Frame()
        {
            LoadScene();
            Time.frameCount++;
            // Every frame lasts exactly fixedDeltaTime times timeScale, 0.02 s at scale 1, and
            // FixedUpdate below runs once per frame while time runs; Unity measures real frame
            // time and runs FixedUpdate zero or more times per frame.
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            keysDown.Clear();
            keysDown.UnionWith(keysNext);
            keysNext.Clear();
            Broadcast(null);
            if (Time.timeScale > 0)
            {
                foreach (Rigidbody body in Components().OfType<Rigidbody>())
                {
                    body.force = Vector3.zero;
                    body.torque = Vector3.zero;
                }
                Broadcast("FixedUpdate");
                Physics.Step();
            }
            Broadcast("Update");
            // Only null, WaitForSeconds and WaitForEndOfFrame ever resume a routine here; a
            // routine that yields another IEnumerator is never resumed, while Unity runs it as a
            // nested coroutine.
            Resume(r => r.wait == null ? r.frame < Time.frameCount : r.wait is WaitForSeconds && Time.time >= r.until);
            Broadcast("OnGUI");
            Resume(r => r.wait is WaitForEndOfFrame);
            foreach (Object o in toDestroy.ToList()) Object.DestroyImmediate(o);
            toDestroy.Clear();
            LoadScene();
        }

        // What the editor's scene view does: OnDrawGizmos to every script of the scene.
        public static void DrawGizmos()
        {
            foreach (MonoBehaviour script in Components().OfType<MonoBehaviour>().ToList()) Call(script, "OnDrawGizmos");
        }

        static void LoadScene()
        {
            if (sceneToLoad == null) return;
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject root in roots.ToList()) Object.DestroyImmediate(root);
            routines.Clear();
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            foreach (GameObject root in roots.ToList()) Awaken(root);
        }

        internal static void Changed() => boxes = null;

        internal static IEnumerable<GameObject> Objects() => Objects(roots.Select(g => g.transform));

        // Active objects from these down, parents before children.
        static IEnumerable<GameObject> Objects(IEnumerable<Transform> from)
        {
            var stack = new Stack<Transform>(from.Reverse());
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (!t.gameObject.active) continue;
                yield return t.gameObject;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        internal static IEnumerable<Component> Components() => Objects().SelectMany(g => g.components.ToArray());

        internal static List<BoxCollider> Boxes() => boxes ??= Components().OfType<BoxCollider>().ToList();

        static bool InScene(GameObject g)
        {
            Transform t = g.transform;
            while (t.parent is not null) t = t.parent;
            return roots.Contains(t.gameObject);
        }

        static bool Live(MonoBehaviour script) => script && script.enabled && script.gameObject.activeInHierarchy;

        // Awake, once, for the scripts of an active object of the scene and of its active children.
        internal static void Awaken(GameObject g)
        {
            if (building || !g.activeInHierarchy || !InScene(g)) return;
            foreach (MonoBehaviour script in Objects(new[] { g.transform }).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
                Wake(script);
        }

        static void Wake(MonoBehaviour script)
        {
            if (script.awoken || !script) return;
            script.awoken = true;
            Call(script, "Awake");
        }

        // The message to every live script, after its Start where that is still due.
        static void Broadcast(string message)
        {
            foreach (MonoBehaviour script in Components().OfType<MonoBehaviour>().ToList())
            {
                if (!Live(script)) continue;
                Wake(script);
                if (!script.started)
                {
                    script.started = true;
                    Call(script, "Start");
                }
                if (message != null && Live(script)) Call(script, message);
            }
        }

        internal static void Send(GameObject g, string message, object argument)
        {
            foreach (MonoBehaviour script in g.components.OfType<MonoBehaviour>().ToList())
                if (Live(script)) Call(script, message, argument);
        }

        // Messages are found by name, private or public; an exception is logged and the frame goes on.
        static void Call(MonoBehaviour script, string message, params object[] arguments)
        {
            Type type = script.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
                messages[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null) return;
            try
            {
                method.Invoke(script, arguments);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal object wait;
            internal int frame;
            internal float until;
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        static void Step(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext())
                {
                    routines.Remove(routine);
                    return;
                }
            }
            catch (Exception e)
            {
                routines.Remove(routine);
                Debug.LogException(e);
                return;
            }
            routine.wait = routine.body.Current;
            routine.frame = Time.frameCount;
            if (routine.wait is WaitForSeconds seconds) routine.until = Time.time + seconds.seconds;
        }

        static void Resume(Func<Routine, bool> due)
        {
            foreach (Routine routine in routines.ToList())
            {
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy) routines.Remove(routine);
                else if (routines.Contains(routine) && due(routine)) Step(routine);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 and read-only here; in Unity it can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only these four keys exist here; Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode { C, R, T, Escape }

    public static class Input
    {
        /// <summary>
        /// An axis never set gives 0 here and a set value comes back unsmoothed; Unity throws
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => Host.axes.GetValueOrDefault(axisName);
        public static bool GetButton(string buttonName) => Host.buttons.GetValueOrDefault(buttonName);
        public static bool GetKeyDown(KeyCode key) => Host.keysDown.Contains(key);
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key) => values.GetValueOrDefault(key) is int i ? i : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue) => values.GetValueOrDefault(key) as string ?? defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets the flag that stops the host loop, where Unity would close the player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        public static void LogException(Exception exception) => Console.WriteLine(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
    }
}
