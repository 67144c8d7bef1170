// Stand-in for the Unity engine core: objects, game objects, components, behaviours, the scene, Instantiate, Destroy and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Stubs;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        private string objectName = "";
        private static int nextId;
        private readonly int id = ++nextId;

        public virtual string name { get => objectName; set => objectName = value; }
        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here, while
        /// Unity's Equals treats it as null, as == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation);

        private static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // This is a shallow copy, so array and list fields stay shared with the original,
                // whereas Unity copies serialized fields when it instantiates a plain asset.
                var copy = (Object)original.MemberwiseClone();
                copy.objectName = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject dst = Engine.CloneTree(src, map);
            dst.name = src.name + "(Clone)";
            Transform d = dst.transform, s = src.transform;
            if (parent != null) { d.SetParent(parent, false); d.localPosition = s.localPosition; d.localRotation = s.localRotation; }
            else { d.localPosition = s.position; d.localRotation = s.rotation; }
            if (pos != null) d.SetPositionAndRotation(pos.Value, rot.Value);
            Engine.Activate(dst);
            return original is Component ? map[original] : dst;
        }

        public static void Destroy(Object o, float t = 0f) { if (o != null) Engine.doomed.Add((o, Time.time + t)); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so asset objects are destroyed too; Unity refuses to
        /// destroy assets without it.
        /// </summary>
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false) { if (o != null) Engine.DestroyNow(o); }
        /// <summary>
        /// A child object marks its root here, while Unity honours DontDestroyOnLoad only on root
        /// objects and warns otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            if (g != null) g.transform.root.gameObject.dontDestroy = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance, unlike Unity's CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab, dontDestroy;
        [SerializeField] private bool active = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            prefab = Engine.BuildingAssets;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        // A prefab (a clone kept out of the scene, or an asset) gets no messages, nor does anything under it.
        internal bool inScene => !destroyed && !transform.root.gameObject.prefab;

        internal void Attach(Component c) { c.go = this; components.Add(c); if (c is Collider k) Physics.all.Add(k); }

        public void SetActive(bool value)
        {
            if (value == active) return;
            if (!value) { if (activeInHierarchy) Engine.Deactivate(this); active = false; }
            else { active = true; if (activeInHierarchy) Engine.Activate(this); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            Attach(c);
            if (c is Behaviour b) { Engine.behaviours.Add(b); if (activeInHierarchy && inScene) Engine.Wake(b); }
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            var list = new List<T>(GetComponents<T>());
            foreach (Transform c in transform) list.AddRange(c.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Inactive objects are searched as well, while Unity's overload without includeInactive
        /// skips components on inactive game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent) { var c = t.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    /// <summary>
    /// There is no enabled property: a behaviour is live while its game object is active in the
    /// hierarchy, whereas Unity can also switch one off on its own.
    /// </summary>
    public class Behaviour : Component { internal bool awoken, started, live; }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// An inactive owner makes the coroutine end at once, without the error Unity logs in that
        /// case.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    // Enumerated by the coroutine until its time has passed.
    public sealed class WaitForSecondsRealtime : IEnumerator
    {
        private readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public object Current => null;
        public bool MoveNext() => Time.realtimeSinceStartup < until;
        public void Reset() { }
    }

    public static class Time
    {
        // Advanced by the stand-in player loop in fixed steps, without sleeping.
        public static float time { get; internal set; }
        /// <summary>
        /// deltaTime always equals the fixed step, even in Update, and fixedDeltaTime cannot be
        /// set; in Unity, deltaTime is the frame time outside FixedUpdate and fixedDeltaTime is
        /// settable.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarning(object m) => Console.WriteLine("[Warning: Unity Log] " + m);
        public static void LogError(object m) => Console.WriteLine("[Error  : Unity Log] " + m);
    }
}

namespace Stubs
{
    using UnityEngine;
    using Object = UnityEngine.Object;

    // The stand-in player loop: one scene, messages found by name, fixed 0.02 s steps.
    public static class Engine
    {
        public const float Step = 0.02f;
        internal const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // While set, new game objects are assets (prefabs) kept out of the scene.
        public static bool BuildingAssets;
        public static event Action BeforeGUI, AfterGUI;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object o, float at)> doomed = new List<(Object o, float at)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();


        private static MethodInfo Message(Type t, string name)
        {
            if (messages.TryGetValue((t, name), out var m)) return m;
            for (Type k = t; m == null && k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour); k = k.BaseType)
                m = k.GetMethod(name, Declared, null, Type.EmptyTypes, null);
            return messages[(t, name)] = m;
        }
        public static void Send(Behaviour b, string name)
        {
            var m = Message(b.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, null);
                if (r is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogError($"{name} of {b.GetType().Name} on {b.name}: {e.InnerException}"); }
        }

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (!b.destroyed && b.go.activeInHierarchy) Enable(b);
        }
        internal static void Enable(Behaviour b) { if (b.live) return; b.live = true; Send(b, "OnEnable"); }
        internal static void Disable(Behaviour b) { if (!b.live) return; b.live = false; Send(b, "OnDisable"); }

        // Awake and OnEnable for every behaviour now active under g, parents first.
        internal static void Activate(GameObject g)
        {
            if (!g.inScene || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray()) if (c is Behaviour b) Wake(b);
            foreach (Transform t in g.transform.Children()) Activate(t.gameObject);
        }
        internal static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray()) if (c is Behaviour b) Disable(b);
            foreach (Transform t in g.transform.Children()) if (t.gameObject.activeSelf) Deactivate(t.gameObject);
        }

        internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject root = Copy(src, map, pairs);
            foreach (var (from, to) in pairs) Serialized.CopyFields(from, to, map);
            return root;
        }
        private static GameObject Copy(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            if (!src.activeSelf) dst.SetActive(false);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(n);
                if (n is Behaviour b) behaviours.Add(b);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform t in src.transform.Children())
                Copy(t.gameObject, map, pairs).transform.SetParent(dst.transform, false);
            return dst;
        }

        // A copy of the hierarchy that stays out of the scene (prefab): nothing under it gets messages.
        public static GameObject ClonePrefab(GameObject original)
        {
            bool was = BuildingAssets;
            BuildingAssets = true;
            try
            {
                GameObject g = CloneTree(original, new Dictionary<Object, Object>());
                g.transform.localPosition = original.transform.position;
                g.transform.localRotation = original.transform.rotation;
                return g;
            }
            finally { BuildingAssets = was; }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (Transform t in g.transform.Children()) DestroyNow(t.gameObject);
                foreach (var c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                g.transform.SetParent(null, false);
                g.transform.destroyed = g.destroyed = true;
            }
            else if (o is Transform tr) DestroyNow(tr.gameObject);
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.live) Disable(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    StopCoroutines(b as MonoBehaviour);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else o.destroyed = true;
        }
        // Pending Destroy calls whose time has come.
        public static void FlushDestroys()
        {
            for (int i = 0; i < doomed.Count; i++)
                if (doomed[i].at <= Time.time + 1e-4f) { var o = doomed[i].o; doomed.RemoveAt(i--); DestroyNow(o); }
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
        // Every scene object not kept by DontDestroyOnLoad is destroyed, as when a scene loads.
        public static void LoadScene()
        {
            foreach (var g in objects.ToArray())
                if (g.inScene && g.transform.parent == null && !g.dontDestroy) DestroyNow(g);
            FlushDestroys();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner) { foreach (var c in coroutines) if (c.owner == (object)owner) c.done = true; }
        private static bool Waiting(Coroutine c) => c.wait is float until ? Time.time < until - 1e-4f : c.wait is Coroutine other && !other.done;
        private static void Advance(Coroutine c)
        {
            if (c.done || c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            if (Waiting(c)) return;
            c.wait = null;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogError($"coroutine of {c.owner.GetType().Name}: {ex}"); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is WaitForSeconds w) { c.wait = Time.time + w.seconds; return; }
                if (y is Coroutine other) { c.wait = other; return; }
                if (y is IEnumerator inner) { c.stack.Push(inner); if (inner is WaitForSecondsRealtime) { if (!inner.MoveNext()) c.stack.Pop(); return; } continue; }
                return;
            }
            c.done = true;
        }

        private static void Each(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.destroyed && b.started && b.go.inScene) Send(b, message);
        }
        private static void Starts()
        {
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.started && !b.destroyed && b.go.inScene) { b.started = true; Send(b, "Start"); }
        }

        // One frame: time advances by one fixed step, then FixedUpdate, coroutines, Update, LateUpdate, OnGUI, destroys.
        public static void Tick()
        {
            // Each frame runs exactly one FixedUpdate, while Unity runs as many as the elapsed
            // time needs, possibly none.
            Time.time += Step;
            Time.realtimeSinceStartup += Step;
            Time.frameCount++;
            Starts();
            Each("FixedUpdate");
            // Coroutines resume here between FixedUpdate and Update, while Unity resumes yield
            // null and WaitForSeconds after Update.
            foreach (var c in coroutines.ToArray()) Advance(c);
            coroutines.RemoveAll(c => c.done);
            Starts();
            Each("Update");
            Each("LateUpdate");
            BeforeGUI?.Invoke();
            Each("OnGUI");
            AfterGUI?.Invoke();
            FlushDestroys();
        }
        public static void Run(float seconds)
        {
            int n = Mathf.RoundToInt(seconds / Step);
            for (int i = 0; i < n; i++) Tick();
        }
    }

    // Instantiate copies public and [SerializeField] fields (not readonly or delegates) as Unity serializes them:
    // arrays, lists, structs and [Serializable] classes element by element; references into the copy point at the copy.
    internal static class Serialized
    {
        private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type t)
        {
            if (fields.TryGetValue(t, out var f)) return f;
            var list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(Object) && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                foreach (var fi in k.GetFields(Engine.Declared))
                {
                    if (fi.IsInitOnly || fi.IsNotSerialized || typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                    if (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) list.Add(fi);
                }
            return fields[t] = list.ToArray();
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var fi in Fields(from.GetType()))
            {
                object v = fi.GetValue(from);
                // A plain class Unity can't serialize keeps the value the copy was constructed with.
                if (v != null && !(v is Object) && !Serializable(v.GetType())) continue;
                fi.SetValue(to, Value(v, map, 0));
            }
        }
        private static bool Serializable(Type t) => t.IsValueType || t == typeof(string) || t.IsArray || t.IsSerializable
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static object Value(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 8) return v;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(Value(e, map, depth + 1));
                return n;
            }
            if (!t.IsValueType && !t.IsSerializable) return v;
            // A struct is already a fresh box here, so it is updated in place.
            object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
            foreach (var fi in Fields(t)) fi.SetValue(copy, Value(fi.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
