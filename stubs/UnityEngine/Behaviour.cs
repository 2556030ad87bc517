// Stands in for the game engine: behaviours, their messages, coroutines and invokes, and the frame loop a host runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        bool on = true;

        /// <summary>A woken behaviour gets OnEnable/OnDisable when this changes on an active object; Start waits for it.</summary>
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (this is MonoBehaviour b && b.awoken && !destroyed && go.inScene && go.activeInHierarchy)
                {
                    EngineHost.Message(b, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    /// <summary>Base of the scripts: messages by name, coroutines and invokes.</summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool awoken;
        [NonSerialized]
        internal bool started;
        [NonSerialized]
        internal bool startQueued;

        public static void print(object message) { Debug.Log(message); }

        /// <summary>Runs the routine to its first yield at once.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartRoutine(this, routine, null); }

        /// <summary>Starts the coroutine method of that name; StopCoroutine(methodName) stops it.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            // Only a method with no parameters is taken. When there is none, this gives null
            // without logging anything, whereas Unity logs an error that the coroutine couldn't be
            // started.
            MethodInfo m = Array.Find(EngineHost.Methods(GetType(), methodName), x => x.GetParameters().Length == 0);
            return m == null ? null : EngineHost.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(string methodName) { EngineHost.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { EngineHost.StopCoroutines(this, null); }
        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            // The name is not checked here or when the call falls due. A name with no matching
            // method does nothing and logs nothing, whereas Unity logs that the method couldn't be
            // called.
            EngineHost.invokes.Add(new EngineHost.Invocation { b = this, name = methodName, at = Time.time + time, repeat = repeatRate });
        }

        public void CancelInvoke(string methodName) { EngineHost.invokes.RemoveAll(i => ReferenceEquals(i.b, this) && i.name == methodName); }
    }

    /// <summary>A running coroutine; yielding it waits for it to finish.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        internal int frame;
        internal int kind;
        internal float at;
        internal Func<bool> until;
    }

    /// <summary>Resumes a coroutine after a number of seconds of scaled time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Resumes a coroutine at the end of the frame.</summary>
    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>Resumes a coroutine after the next fixed step.</summary>
    public sealed class WaitForFixedUpdate
    {
    }

    /// <summary>The host's side of the engine: frames, scenes, resources, data folder, log and input.</summary>
    public static class EngineHost
    {
        /// <summary>A pending Invoke or InvokeRepeating.</summary>
        internal sealed class Invocation
        {
            internal MonoBehaviour b;
            internal string name;
            internal float at;
            internal float repeat;
        }

        const int NextFrame = 0, Seconds = 1, EndOfFrame = 2, FixedStep = 3, Until = 4;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> starts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        internal static readonly object NoArg = new object();
        internal static readonly string[] levels = { "loadScreen", "locker_room", "world", "shop", "game_scene", "bonus_scene" };
        internal static bool buildingAsset;
        internal static bool inFixed;
        internal static bool quit;
        internal static string dataFolder;
        internal static string pendingLevel;
        internal static AsyncOperation pendingOp;
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static double fixedTime;
        internal static int frame;
        static bool referencesLoaded;
        static string resourcesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string ResourcesFolder
        {
            get { return resourcesFolder; }
            set
            {
                resourcesFolder = value;
                Resources.Clear();
            }
        }

        /// <summary>Application.persistentDataPath; PlayerPrefs and the device id are read from there.</summary>
        public static void SetDataFolder(string path)
        {
            System.IO.Directory.CreateDirectory(path);
            dataFolder = path;
            PlayerPrefs.Reload();
            SystemInfo.id = null;
        }

        public static void SetLoadedLevel(string name) { Application.level = name; }
        public static Action<string> LogHandler { get; set; } = Console.WriteLine;
        public static event Action<string> LevelLoaded;

        public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

        public static void SetPointer(Vector3 screenPosition, bool pressed)
        {
            Input.pointer = screenPosition;
            Input.pointerDown = pressed;
        }

        /// <summary>Frames at about 30 a second of wall clock.</summary>
        public static void Run(float seconds) { RunUntil(() => false, seconds); }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && !quit && sw.Elapsed.TotalSeconds < timeoutSeconds)
            {
                double start = sw.Elapsed.TotalMilliseconds;
                RunFrame();
                int wait = (int)(1000.0 / 30 - (sw.Elapsed.TotalMilliseconds - start));
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
            return done();
        }

        /// <summary>One frame: time, input, Start, FixedUpdate, Update, coroutines and invokes, LateUpdate, end of frame, destroys, scene switch.</summary>
        public static void RunFrame()
        {
            frame++;
            double now = clock.Elapsed.TotalSeconds;
            Time.dt = (float)Math.Min(now - lastFrame, 1 / 3.0) * Time.timeScale;
            lastFrame = now;
            Time.t += Time.dt;
            Input.NextFrame();
            RunStarts();
            inFixed = true;
            while (Time.fixedDeltaTime > 0 && fixedTime + Time.fixedDeltaTime <= Time.t)
            {
                fixedTime += Time.fixedDeltaTime;
                Each("FixedUpdate");
                Resume(FixedStep);
            }
            inFixed = false;
            Each("Update");
            Resume(NextFrame);
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.b.destroyed)
                {
                    invokes.Remove(i);
                }
                else if (i.at <= Time.t && invokes.Contains(i))
                {
                    if (i.repeat > 0)
                    {
                        i.at += i.repeat;
                    }
                    else
                    {
                        invokes.Remove(i);
                    }
                    Message(i.b, i.name);
                }
            }
            Each("LateUpdate");
            Resume(EndOfFrame);
            List<KeyValuePair<Object, float>> due = destroys.FindAll(d => d.Value <= Time.t);
            destroys.RemoveAll(d => d.Value <= Time.t);
            due.ForEach(d => DestroyNow(d.Key));
            AsyncOperation op = pendingOp;
            if (op != null && op.frame < frame)
            {
                op.progress = 0.9f;
                if (op.allowSceneActivation)
                {
                    pendingOp = null;
                    SwitchScene(op.level);
                    op.progress = 1;
                    op.isDone = true;
                }
            }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                SwitchScene(level);
            }
        }

        /// <summary>For tests: destroys every object, clears coroutines, invokes and pending loads, scene "", timeScale 1, input cleared.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.transform.parent == null)
                {
                    DestroyNow(g);
                }
            }
            objects.Clear();
            behaviours.Clear();
            starts.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pendingLevel = null;
            pendingOp = null;
            quit = false;
            Application.level = "";
            Time.timeScale = 1;
            Input.pressed.Clear();
            Input.pointerDown = false;
            Input.NextFrame();
            lastFrame = clock.Elapsed.TotalSeconds;
            fixedTime = Time.t;
        }

        static void SwitchScene(string name)
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.transform.parent == null && !g.kept)
                {
                    DestroyNow(g);
                }
            }
            Application.level = name;
            LevelLoaded?.Invoke(name);
            Broadcast("OnLevelWasLoaded", Application.loadedLevel);
        }

        static void RunStarts()
        {
            List<MonoBehaviour> waiting = new List<MonoBehaviour>();
            while (starts.Count > 0)
            {
                MonoBehaviour[] batch = starts.ToArray();
                starts.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    if (b.destroyed || b.started)
                    {
                        continue;
                    }
                    if (b.enabled && b.go.activeInHierarchy)
                    {
                        b.started = true;
                        Message(b, "Start");
                    }
                    else
                    {
                        waiting.Add(b);
                    }
                }
            }
            starts.AddRange(waiting);
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && !b.destroyed && b.enabled && b.go.activeInHierarchy)
                {
                    Message(b, message);
                }
            }
        }

        /// <summary>Awake once, then OnEnable if enabled, and Start queued.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Message(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.go.activeInHierarchy)
            {
                Message(b, "OnEnable");
            }
            if (!b.startQueued)
            {
                b.startQueued = true;
                starts.Add(b);
            }
        }

        /// <summary>The methods of that name with at most one parameter, on the type and its bases, private ones too.</summary>
        internal static MethodInfo[] Methods(Type type, string name)
        {
            MethodInfo[] found;
            if (!methods.TryGetValue((type, name), out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            list.Add(m);
                        }
                    }
                }
                methods[(type, name)] = found = list.ToArray();
            }
            return found;
        }

        /// <summary>Calls a message method; one with a parameter gets the argument, one returning IEnumerator runs as a coroutine. False if there is none.</summary>
        internal static bool Message(MonoBehaviour b, string name, object arg = null)
        {
            arg = arg ?? NoArg;
            MethodInfo[] ms = Methods(b.GetType(), name);
            if (ms.Length == 0)
            {
                return false;
            }
            MethodInfo m = Array.Find(ms, x => x.GetParameters().Length == (arg == NoArg ? 0 : 1)) ?? ms[0];
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg != NoArg ? arg : ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
            try
            {
                if (m.Invoke(b, args) is IEnumerator e)
                {
                    b.StartCoroutine(e);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
            }
            return true;
        }

        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator routine, string name)
        {
            if (!b.go.activeInHierarchy || !b.go.inScene)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = b, routine = routine, name = name };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more || c.done)
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            object y = c.routine.Current;
            c.frame = frame;
            c.kind = NextFrame;
            if (y is WaitForSeconds w)
            {
                c.kind = Seconds;
                c.at = Time.t + w.seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.kind = EndOfFrame;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.kind = FixedStep;
            }
            else if (y is Coroutine n)
            {
                c.kind = Until;
                c.until = () => n.done;
            }
            else if (y is AsyncOperation op)
            {
                c.kind = Until;
                c.until = () => op.isDone;
            }
            else if (y is WWW www)
            {
                c.kind = Until;
                c.until = () => www.isDone;
            }
        }

        static void Resume(int phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                bool due = phase == NextFrame
                    ? c.frame < frame && (c.kind == NextFrame || (c.kind == Seconds && c.at <= Time.t) || (c.kind == Until && c.until()))
                    : c.kind == phase;
                if (due && !c.done)
                {
                    Step(c);
                }
            }
        }

        internal static void StopCoroutines(MonoBehaviour b, string name)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, b) && (name == null || c.name == name))
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
            }
        }

        /// <summary>Destroys now: OnDisable then OnDestroy on the behaviours, the object leaves the tree.</summary>
        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed)
            {
                return;
            }
            if (o is GameObject g)
            {
                Teardown(g);
                g.transform.Attach(null);
            }
            else if (o is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            }
            else if (o is Component c)
            {
                RemoveComponent(c);
                c.go.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Teardown(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                RemoveComponent(c);
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                Teardown(child.gameObject);
            }
            g.destroyed = true;
            objects.Remove(g);
        }

        static void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.awoken && b.enabled && b.go.activeInHierarchy)
                {
                    Message(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Message(b, "OnDestroy");
                }
                StopCoroutines(b, null);
                invokes.RemoveAll(i => ReferenceEquals(i.b, b));
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        /// <summary>Sends a message to every live behaviour on an active object.</summary>
        internal static void Broadcast(string message, object arg = null)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.go.activeInHierarchy)
                {
                    Message(b, message, arg);
                }
            }
        }

        /// <summary>A component class by name or full name from the loaded assemblies (and, once, the ones they reference).</summary>
        internal static Type FindType(string name)
        {
            Type found;
            if (!types.TryGetValue(name, out found))
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] all;
                    try
                    {
                        all = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        all = e.Types;
                    }
                    found = Array.Find(all, t => t != null && typeof(Component).IsAssignableFrom(t) && (t.FullName == name || t.Name == name));
                    if (found != null)
                    {
                        break;
                    }
                }
                if (found != null)
                {
                    types[name] = found;
                }
                else if (!referencesLoaded)
                {
                    referencesLoaded = true;
                    for (int count = 0; count != AppDomain.CurrentDomain.GetAssemblies().Length;)
                    {
                        Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
                        count = loaded.Length;
                        foreach (Assembly a in loaded)
                        {
                            foreach (AssemblyName n in a.GetReferencedAssemblies())
                            {
                                if (!n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && n.Name != "netstandard")
                                {
                                    try
                                    {
                                        Assembly.Load(n);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    return FindType(name);
                }
            }
            return found;
        }

        internal static void Log(string line)
        {
            LogHandler?.Invoke(line);
        }
    }
}
