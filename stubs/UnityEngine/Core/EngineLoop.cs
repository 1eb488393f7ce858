// Stand-in for the engine's player loop and services: EngineLoop (host API), Time, Input, KeyCode, Debug, Application, PlayerPrefs, Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public const float FrameSeconds = 1f / 60f;
        static int _frame;
        static LoopContext _context = new LoopContext();
        static readonly List<(int frame, Action act)> Later = new List<(int, Action)>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<(KeyCode key, int frame)> KeyPresses = new List<(KeyCode, int)>();
        internal static readonly HashSet<int> TriggerFrames = new HashSet<int>();
        internal static int Frame => _frame;
        internal static int Phase;
        internal static double GameTime => _frame / 60.0;
        internal static double RealTime => RealtimeMicroseconds / 1e6;

        public static long RealtimeMicroseconds => _frame * 1_000_000L / 60;
        public static event Action FrameStarted;
        public static List<string> LogLines { get; } = new List<string>();

        internal static void Ensure()
        {
            if (SynchronizationContext.Current != _context) SynchronizationContext.SetSynchronizationContext(_context);
        }

        public static void RunFrame()
        {
            Ensure();
            _frame++;
            Guard(() => FrameStarted?.Invoke());
            KeyPresses.RemoveAll(p => p.frame < _frame - 1);
            TriggerFrames.RemoveWhere(f => f < _frame);
            foreach (var op in Later.Where(l => l.frame < _frame).ToArray()) { Later.Remove(op); Guard(op.act); }
            for (MonoBehaviour[] fresh; (fresh = behaviours.Where(b => !b.started).ToArray()).Length > 0;)
                foreach (var b in fresh)
                    if (b.running && !b.started) { b.started = true; b.Call("Start"); }
            foreach (var b in behaviours.ToArray()) if (b.running && b.started) b.Call("Update");
            _context.Pump();
            Phase++;
            Coroutine.Resume(false);
            foreach (var b in behaviours.ToArray()) if (b.running && b.started) b.Call("LateUpdate");
            Phase++;
            Coroutine.Resume(true);
            while (DestroyQueue.Count > 0)
            {
                var o = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        public static void RunFrames(int n) { for (var i = 0; i < n; i++) RunFrame(); }
        public static void PressKey(KeyCode key) => KeyPresses.Add((key, _frame + 1));
        public static void PressTrigger() => TriggerFrames.Add(_frame + 1);
        internal static bool TriggerDown => TriggerFrames.Contains(_frame);

        public static void SetPaused(bool paused)
        {
            Ensure();
            foreach (var b in behaviours.ToArray()) if (b.running) b.Call("OnApplicationPause", paused);
        }

        public static void Quit()
        {
            Ensure();
            foreach (var b in behaviours.ToArray()) if (b.running) b.Call("OnApplicationQuit");
            SceneManager.UnloadAll();
            foreach (var o in DestroyQueue.ToArray()) DestroyNow(o);
            DestroyQueue.Clear();
        }

        public static void Reset()
        {
            _context = new LoopContext();
            Ensure();
            SceneManager.UnloadAll();
            foreach (var c in Coroutine.All.ToArray()) c.Stop();
            behaviours.Clear();
            DestroyQueue.Clear();
            Later.Clear();
            KeyPresses.Clear();
            TriggerFrames.Clear();
            _frame = 0;
            Phase = 0;
            Resources.Cache.Clear();
            PlayerPrefs.Forget();
            Random.InitState(0);
            lock (LogLines) LogLines.Clear();
        }

        public static void RegisterScene(string path, Action build) { Ensure(); SceneManager.Registry[path] = build; }
        public static Scene LoadScene(string path) { Ensure(); return new Scene(SceneManager.Load(path, LoadSceneMode.Single)); }
        public static GameObject NewPrefab(string name) => new GameObject(name, true);

        internal static void RunLater(Action act) => Later.Add((_frame, act));
        internal static void QueueDestroy(Object o) { if (!DestroyQueue.Contains(o)) DestroyQueue.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (Object.Dead(o)) return;
            if (o is GameObject go)
            {
                go.DestroyTree(true);
                go.DestroyTree(false);
                var t = go.transform;
                if (t.parentTransform is object) t.parentTransform.children.Remove(t);
                else go.sceneData?.roots.Remove(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.running) mb.Disable();
                    if (mb.awoken) mb.Call("OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Continuations of `await` posted here run on the loop's thread, once per frame, after Update.
        sealed class LoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback d, object state)> _queue = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            internal void Pump()
            {
                int n;
                lock (_queue) n = _queue.Count;
                for (var i = 0; i < n; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (_queue) item = _queue.Dequeue();
                    Guard(() => item.d(item.state));
                }
            }
        }
    }

    public static class Time
    {
        public static float time => (float)EngineLoop.GameTime;
        /// <summary>
        /// Both deltas are fixed at 1/60 s here, however much time actually passes; Unity measures
        /// each frame instead.
        /// </summary>
        public static float deltaTime => EngineLoop.FrameSeconds;
        public static float unscaledDeltaTime => EngineLoop.FrameSeconds;
        public static int frameCount => EngineLoop.Frame;
        /// <summary>
        /// This value comes from the frame count, not from a wall clock as in Unity: frame 120
        /// reads 2 s.
        /// </summary>
        public static float realtimeSinceStartup => (float)EngineLoop.RealTime;
    }

    /// <summary>
    /// Only seven keys are defined here, while Unity's KeyCode has many more.
    /// </summary>
    public enum KeyCode
    {
        Space = 32,
        A = 97, C = 99, P = 112, R = 114, S = 115,
        Joystick1Button0 = 350
    }

    public static class Input
    {
        /// <summary>
        /// A key queued by EngineLoop.PressKey reads as down on the next frame only and as up on
        /// the frame after that, so each press is a one-frame tap. In Unity, the up event comes
        /// only when the key is released.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => EngineLoop.KeyPresses.Contains((key, EngineLoop.Frame));
        public static bool GetKeyUp(KeyCode key) => EngineLoop.KeyPresses.Contains((key, EngineLoop.Frame - 1));
    }

    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", exception);

        static void Write(string kind, object message)
        {
            var line = $"[{kind}] {message ?? "Null"}";
            lock (EngineLoop.LogLines)
            {
                EngineLoop.LogLines.Add(line);
                Console.WriteLine(line);
            }
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unity picks this path per platform. Here it is the PERSISTENT_DATA_PATH
                // variable, or a folder under the temp path, and the folder is created on each
                // read.
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "xr-persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }

    // Kept in PlayerPrefs.json under persistentDataPath and written on every change, so values survive runs.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _file;

        static Dictionary<string, string> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (_values != null && file == _file) return _values;
                _file = file;
                try { _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)); }
                catch (Exception) { _values = null; }
                return _values ??= new Dictionary<string, string>();
            }
        }

        internal static void Forget() => _values = null;

        static void Set(string key, string value)
        {
            Values[key] = value;
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.StartsWith("i:") && int.TryParse(v.Substring(2), out var n) ? n : defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i:" + value);
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        public static void SetString(string key, string value) => Set(key, "s:" + value);
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> Cache = new Dictionary<string, GameObject>();

        // No art ships with the stand-in: each path gives one blank placeholder prefab.
        public static Object Load(string path)
        {
            // Unity returns null for a path with no asset. Here any path, or a path whose cached
            // placeholder was destroyed, gives a new blank prefab, which is then reused for later
            // loads of that path.
            if (!Cache.TryGetValue(path, out var prefab) || prefab == null) Cache[path] = prefab = EngineLoop.NewPrefab(path);
            return prefab;
        }
    }
}
