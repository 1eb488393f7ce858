// Stand-in for the engine's scenes and Addressables: scenes are built by code registered with EngineLoop.RegisterScene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string path, name;
        internal int handle;
        internal bool live, loaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        public int handle => data?.handle ?? 0;
        public bool isLoaded => data != null && data.loaded;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray();

        public static bool operator ==(Scene a, Scene b) => ReferenceEquals(a.data, b.data);
        public static bool operator !=(Scene a, Scene b) => !ReferenceEquals(a.data, b.data);
        public override bool Equals(object other) => other is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Registry = new Dictionary<string, Action>();
        static readonly List<SceneData> Loaded = new List<SceneData>();
        static SceneData _active, _building;
        static int _handles;

        public static int sceneCount => Loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(Loaded[index]);
        public static Scene GetActiveScene() => new Scene(_active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            _active = scene.data;
            return true;
        }

        // Where a new GameObject lands: the scene being built, else the active one (an empty one is made if none).
        internal static SceneData Target() => _building ?? _active ?? (_active = Add("Untitled", ""));

        static SceneData Add(string name, string path)
        {
            var s = new SceneData { name = name, path = path, handle = ++_handles, live = true, loaded = true };
            Loaded.Add(s);
            return s;
        }

        internal static string Resolve(string key) =>
            Registry.ContainsKey(key) ? key : Registry.Keys.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == key);

        internal static SceneData Load(string key, LoadSceneMode mode)
        {
            var path = Resolve(key) ?? throw new ArgumentException($"Scene '{key}' couldn't be loaded because it has not been registered.");
            if (mode == LoadSceneMode.Single) UnloadAll();
            var s = Add(Path.GetFileNameWithoutExtension(path), path);
            s.live = false;
            if (mode == LoadSceneMode.Single || _active == null) _active = s;
            var outer = _building;
            _building = s;
            try { Registry[path](); }
            finally { _building = outer; }
            s.live = true;
            foreach (var root in s.roots.ToArray())
                if (root.sceneData == s && root.Running) root.Activate();
            return s;
        }

        internal static void Unload(SceneData s)
        {
            if (s == null || !s.loaded) return;
            Loaded.Remove(s);
            if (_active == s) _active = Loaded.FirstOrDefault();
            foreach (var root in s.roots.ToArray()) EngineLoop.DestroyNow(root);
            s.loaded = s.live = false;
        }

        internal static void UnloadAll() { foreach (var s in Loaded.ToArray()) Unload(s); }

        internal static IEnumerable<GameObject> LiveObjects() =>
            Loaded.Where(s => s.live).ToArray().SelectMany(s => s.roots.ToArray()).SelectMany(r => r.Walk(false));
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(Task<TObject> task) { Task = task; }
        public Task<TObject> Task { get; }

        // The operation runs at the start of the next frame; awaiting code resumes in that frame.
        internal static AsyncOperationHandle<TObject> NextFrame(Func<TObject> operation)
        {
            var tcs = new TaskCompletionSource<TObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            EngineLoop.RunLater(() =>
            {
                try { tcs.SetResult(operation()); }
                catch (Exception e) { tcs.SetException(e); }
            });
            return new AsyncOperationHandle<TObject>(tcs.Task);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        internal SceneInstance(Scene scene) { Scene = scene; }
        public Scene Scene { get; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator { }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        readonly string _key;
        SceneData _scene;

        public AssetReference(string guid) { _key = guid; }
        public virtual object RuntimeKey => _key;

        /// <summary>
        /// The activateOnLoad and priority arguments are ignored: the scene is built and its roots
        /// are activated when the operation runs a frame later. Addressables instead holds the
        /// scene back until SceneInstance.ActivateAsync when activateOnLoad is false.
        /// </summary>
        public virtual AsyncOperationHandle<SceneInstance> LoadSceneAsync(LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100) =>
            AsyncOperationHandle<SceneInstance>.NextFrame(() => new SceneInstance(new Scene(_scene = SceneManager.Load(_key, loadMode))));

        public virtual AsyncOperationHandle<SceneInstance> UnLoadScene() =>
            AsyncOperationHandle<SceneInstance>.NextFrame(() =>
            {
                var s = _scene;
                _scene = null;
                SceneManager.Unload(s);
                return new SceneInstance(new Scene(s));
            });
    }

    public static class Addressables
    {
        /// <summary>
        /// Only the two zero-valued members are defined, so None and UseFirst compare equal and
        /// both take the first location; Addressables also has Union and Intersection.
        /// </summary>
        public enum MergeMode { None = 0, UseFirst = 0 }

        sealed class Location : IResourceLocation
        {
            public string PrimaryKey { get; set; }
        }

        /// <summary>
        /// The type argument is ignored, and only keys that resolve to registered scenes give
        /// locations.
        /// </summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(IList<object> keys, MergeMode mode, Type type = null) =>
            AsyncOperationHandle<IList<IResourceLocation>>.NextFrame(() =>
            {
                var found = keys.Select(k => SceneManager.Resolve(k?.ToString() ?? "")).Where(p => p != null).Distinct()
                    .Select(p => (IResourceLocation)new Location { PrimaryKey = p }).ToList();
                return mode == MergeMode.UseFirst ? found.Take(1).ToList() : found;
            });
    }
}
