// Stand-in for the engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour with their lifecycle and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        int _id = ++_nextId;
        string _name;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _id;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => _id;

        internal static bool Dead(Object o) => o is null || o.destroyed;
        /// <summary>
        /// Here two different destroyed objects compare equal, because both count as null. Unity
        /// compares two live references by instance ID, so only the same object matches.
        /// </summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) { if (!Dead(obj)) EngineLoop.QueueDestroy(obj); }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            SceneManager.LiveObjects().SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            Clone(original, parent, instantiateInWorldSpace, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, true, (position, rotation));

        static T Clone<T>(T original, Transform parent, bool worldStays, (Vector3 p, Quaternion r)? pose) where T : Object
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy._id = ++_nextId;
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = GameObject.CloneTree(src, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            root.name = src.name + "(Clone)";
            var t = root.transform;
            if (pose != null) { t.localPosition = pose.Value.p; t.localRotation = pose.Value.r; }
            else if (worldStays || parent is null) { t.localPosition = src.transform.position; t.localRotation = src.transform.rotation; }
            if (parent is null) root.Place(SceneManager.Target());
            else t.SetParent(parent, worldStays);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        // Program components copy their serialized fields (as a scene file would); engine components copy all state.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabledField = b.enabledField;
            var engine = IsEngine(src.GetType());
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (engine || Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static bool IsEngine(Type t) => t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro"));

        static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && (f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField"));

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(CopyValue(e, map));
                    return nl;
                // Other values are shared by reference between the original and the clone. This
                // includes instances of plain serializable classes and dictionaries. Unity
                // serializes the fields of a serializable class by value, so its clone gets a
                // separate instance.
                default: return v;
            }
        }
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        bool _active = true;
        Transform _transform;

        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            EngineLoop.Ensure();
            this.name = name;
            _transform = new Transform { go = this };
            components.Add(_transform);
            if (!prefab) Place(SceneManager.Target());
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform.parentTransform is null || _transform.parentTransform.go.activeInHierarchy);
        public Scene scene => new Scene(sceneData);
        internal bool Running => !destroyed && sceneData != null && sceneData.live && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_active == value) return;
            var was = Running;
            _active = value;
            Refresh(was);
        }

        internal void Refresh(bool was)
        {
            var now = Running;
            if (now && !was) Activate();
            else if (was && !now) Deactivate();
        }

        // Root of its scene (or a prefab root when scene is null).
        internal void Place(SceneData scene)
        {
            var was = Running;
            SetScene(scene);
            scene?.roots.Add(this);
            Refresh(was);
        }

        internal void SetScene(SceneData scene)
        {
            sceneData = scene;
            foreach (var c in _transform.children) c.go.SetScene(scene);
        }

        internal void Activate()
        {
            foreach (var c in components.ToArray())
            {
                if (!Running) return;
                if (c is MonoBehaviour mb && !mb.destroyed) mb.Wake();
            }
            foreach (var ch in _transform.children.ToArray())
            {
                if (!Running) return;
                if (ch.go._active && ReferenceEquals(ch.parentTransform, _transform)) ch.go.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); if (mb.running) mb.Disable(); }
            foreach (var ch in _transform.children.ToArray())
                if (ch.go._active) ch.go.Deactivate();
        }

        internal void DestroyTree(bool disable)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    if (disable) { mb.StopAllCoroutines(); if (mb.running) mb.Disable(); }
                    else if (mb.awoken && !mb.destroyed) mb.Call("OnDestroy");
                }
            foreach (var ch in _transform.children.ToArray()) ch.go.DestroyTree(disable);
            if (disable) return;
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                if (_transform is RectTransform) return _transform;
                var rt = new RectTransform { go = this };
                rt.Adopt(_transform);
                components[components.IndexOf(_transform)] = rt;
                _transform.destroyed = true;
                return _transform = rt;
            }
            foreach (var a in componentType.GetCustomAttributes(true).Where(a => a.GetType().Name == "RequireComponent"))
                foreach (var f in a.GetType().GetFields())
                    if (f.GetValue(a) is Type req && GetComponent(req) is null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && Running) mb.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in _transform.children.ToArray())
                foreach (var g in ch.go.Walk(includeInactive)) yield return g;
        }

        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true) { _active = src._active, tag = src.tag };
            map[src] = go;
            if (src._transform is RectTransform) go.AddComponent(typeof(RectTransform));
            go._transform.Adopt(src._transform, false);
            map[src._transform] = go._transform;
            foreach (var c in src.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var ch in src._transform.children)
            {
                var cc = CloneTree(ch.go, map)._transform;
                cc.parentTransform = go._transform;
                go._transform.children.Add(cc);
            }
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go is object) go.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && go.Running)
                {
                    if (value && !mb.running) mb.Enable();
                    else if (!value && mb.running) mb.Disable();
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, running;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
        public void StopCoroutine(IEnumerator routine) => Coroutine.StopWhere(c => ReferenceEquals(c.owner, this) && ReferenceEquals(c.root, routine));
        public void StopCoroutine(Coroutine routine) { if (routine is object && ReferenceEquals(routine.owner, this)) routine.Stop(); }
        public void StopAllCoroutines() => Coroutine.StopWhere(c => ReferenceEquals(c.owner, this));

        internal void Wake()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (enabledField && !running && !destroyed && go.Running) Enable();
        }

        internal void Enable() { running = true; EngineLoop.behaviours.Add(this); Call("OnEnable"); }
        internal void Disable() { running = false; EngineLoop.behaviours.Remove(this); Call("OnDisable"); }

        static readonly Dictionary<(Type, string), MethodInfo> Magic = new Dictionary<(Type, string), MethodInfo>();

        // Engine messages (Awake, Start, Update, ...) are found by name on the script's class chain, private or not.
        internal void Call(string method, params object[] args)
        {
            var key = (GetType(), method);
            if (!Magic.TryGetValue(key, out var mi))
            {
                var sig = args.Select(a => a.GetType()).ToArray();
                for (var t = GetType(); mi == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, sig, null);
                Magic[key] = mi;
            }
            if (mi == null) return;
            EngineLoop.Ensure();
            // The returned value is dropped. So an IEnumerator Start builds its iterator but never
            // runs its body here, whereas Unity runs such a Start as a coroutine.
            try { mi.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
