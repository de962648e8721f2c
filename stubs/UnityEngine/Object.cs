// Stand-in for Unity's object model (Object, GameObject, Component, Transform) and its player loop.
// Not Unity: a plain hierarchy, Instantiate by copying serialized fields, and one engine step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model without a native engine: objects sit in plain parent and child
    /// lists, Engine.Step runs FixedUpdate, Update and LateUpdate once each per step and then
    /// destroys what Destroy queued, lifecycle messages are found by reflection on parameterless
    /// methods, exceptions in them become reported event lines, and Instantiate copies fields by
    /// reflection rather than by Unity serialization.
    /// </summary>
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get => _name; set => _name = value; }
        static bool Alive(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => !Alive(a) || !Alive(b) ? !Alive(a) && !Alive(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Instantiate(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Instantiate(original, parent, position, rotation);
        public static void Destroy(Object obj) { if (obj) Engine.pending.Add(obj); }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        /// <summary>
        /// Only a GameObject argument is kept; Unity also accepts a component and keeps its
        /// GameObject, which this stub ignores.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { if (obj is GameObject go) go.keep = true; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, sceneRoot, keep;
        public int layer;
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject(string name, params Type[] components) : this(name, true, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool scene, bool rect = false)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            if (scene) { sceneRoot = true; Engine.roots.Add(this); }
        }
        void Attach(Component c) { c.go = this; components.Add(c); }

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool live => !destroyed && activeInHierarchy && transform.root.gameObject.sceneRoot;
        public void SetActive(bool value) { if (active != value) Engine.Change(this, () => active = value); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            if (live) Engine.Enable(c);
            return c;
        }
        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }
        public T GetComponent<T>() { foreach (Component c in components) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Subtree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !active) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToList())
                foreach (GameObject g in child.gameObject.Subtree(includeInactive)) yield return g;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;
        internal Dictionary<string, Action> calls;
        public GameObject gameObject => go;
        /// <summary>
        /// Throws NullReferenceException once destroyed, where Unity throws
        /// MissingReferenceException.
        /// </summary>
        public Transform transform => destroyed ? throw new NullReferenceException($"The {GetType().Name} has been destroyed") : go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (awoken && go.live) Engine.Call(this, value ? "OnEnable" : "OnDisable"); }
        }
        public bool isActiveAndEnabled => m_Enabled && !destroyed && go.live;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object; unlike Unity, no Awake or OnEnable is called.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) is null) return null;
            return t;
        }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            Engine.Change(go, () =>
            {
                if (_parent is null) { go.sceneRoot = false; Engine.roots.Remove(go); } else _parent.children.Remove(this);
                _parent = p;
                if (p is null) { go.sceneRoot = true; Engine.roots.Add(go); } else p.children.Add(this);
            });
            // Only position and rotation are restored; Unity with worldPositionStays also adjusts
            // localScale to keep the world scale, but this stub leaves localScale unchanged.
            if (worldPositionStays) { position = pos; rotation = rot; }
        }
        internal void AttachTo(Transform p) { _parent = p; p.children.Add(this); }
        internal void Detach() { if (_parent is null) Engine.roots.Remove(go); else _parent.children.Remove(this); }

        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchorMin, anchorMax;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The text is dropped; Unity's attribute keeps it in a tooltip field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time;
        /// <summary>
        /// Fixed at one physics step because each Engine.Step is one frame; in Unity deltaTime is
        /// the measured frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => System.Diagnostics.Trace.TraceWarning("{0}", message);
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every process draws the same sequence; Unity seeds its generator
        /// differently at each start.
        /// </summary>
        static readonly System.Random rng = new System.Random(0);
        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
    }

    /// <summary>The player loop: callbacks by name, one engine step, deferred destroys, and the report
    /// of what the game shows or plays (sounds, effects, damage, deaths).</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> pending = new List<Object>();
        static readonly string[] phases = { "FixedUpdate", "Update", "LateUpdate" };
        public static readonly List<string> events = new List<string>();
        public static event Action<string> reported;

        public static void Report(string line)
        {
            line = $"[{Time.time:0.00}] {line}";
            events.Add(line);
            reported?.Invoke(line);
        }

        public static IEnumerable<GameObject> SceneObjects() => roots.ToList().Where(r => r.live).SelectMany(r => r.Subtree(false));

        public static void Step()
        {
            // FixedUpdate runs exactly once per step here, where Unity may run it zero or several
            // times per frame.
            foreach (string phase in phases)
                foreach (MonoBehaviour b in SceneObjects().SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                {
                    if (!b.isActiveAndEnabled) continue;
                    if (!b.started) { b.started = true; Call(b, "Start"); if (!b.isActiveAndEnabled) continue; }
                    Call(b, phase);
                }
            Flush();
            Time.time += Time.fixedDeltaTime;
        }

        /// <summary>Ends the current scene: every scene object not kept on load goes.</summary>
        public static void NewScene()
        {
            foreach (GameObject r in roots.ToList()) if (!r.keep) DestroyNow(r);
            Flush();
            events.Clear();
            Time.time = 0f;
        }

        public static void Flush()
        {
            while (pending.Count > 0)
            {
                var list = pending.ToList();
                pending.Clear();
                list.ForEach(DestroyNow);
            }
        }

        internal static void Call(Component c, string method)
        {
            c.calls = c.calls ?? new Dictionary<string, Action>();
            if (!c.calls.TryGetValue(method, out Action a))
            {
                MethodInfo mi = null;
                for (Type t = c.GetType(); mi == null && t != typeof(Component); t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                c.calls[method] = a = mi == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), c, mi);
            }
            try { a?.Invoke(); }
            catch (Exception e) { Report($"error {c.GetType().Name}.{method}: {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}"); }
        }

        internal static void Enable(Component c)
        {
            if (!c.awoken) { c.awoken = true; Call(c, "Awake"); }
            if (c is Behaviour b && b.enabled && c.go.live) Call(c, "OnEnable");
        }

        /// <summary>Runs a change to the hierarchy and calls Awake/OnEnable/OnDisable on what it
        /// brought into or took out of the running scene.</summary>
        internal static void Change(GameObject go, Action change)
        {
            List<Component> Live() => go.Subtree(true).Where(g => g.live).SelectMany(g => g.components).ToList();
            var before = Live();
            change();
            var after = Live();
            foreach (Component c in before.Except(after)) if (c is Behaviour b && b.enabled && c.awoken) Call(c, "OnDisable");
            foreach (Component c in after.Except(before)) Enable(c);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                var comps = g.Subtree(true).SelectMany(x => x.components).ToList();
                foreach (Component c in comps) if (c is Behaviour b && b.enabled && c.go.live && c.awoken) Call(c, "OnDisable");
                foreach (Component c in comps) if (c.awoken) Call(c, "OnDestroy");
                g.transform.Detach();
                foreach (GameObject x in g.Subtree(true).ToList()) { x.destroyed = true; x.components.ForEach(c => c.destroyed = true); }
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b.enabled && c.go.live && c.awoken) Call(c, "OnDisable");
                if (c.awoken) Call(c, "OnDestroy");
                c.go.components.Remove(c);
                c.destroyed = true;
            }
            else if (!(o is Component)) o.destroyed = true;
        }

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Anything other than a GameObject or Component fails this cast, so a ScriptableObject
            // cannot be instantiated here as it can in Unity.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Clone(source, map);
            copy.name = source.name + "(Clone)";
            if (position.HasValue) copy.transform.localPosition = position.Value;
            if (rotation.HasValue) copy.transform.localRotation = rotation.Value;
            if (parent is null) Change(copy, () => { copy.sceneRoot = true; roots.Add(copy); });
            else copy.transform.SetParent(parent);
            return (T)map[original];
        }

        /// <summary>Copies a hierarchy as a detached (prefab) object: public and [SerializeField] fields
        /// are copied, and references into the copied hierarchy point at the copy.</summary>
        public static GameObject Clone(GameObject source, Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            GameObject Copy(GameObject s, Transform parent)
            {
                var c = new GameObject(s.name, false, s.transform is RectTransform) { layer = s.layer, active = s.active };
                map[s] = c;
                map[s.transform] = c.transform;
                if (parent != null) c.transform.AttachTo(parent);
                foreach (Component comp in s.components) if (!(comp is Transform)) map[comp] = c.Attach(comp.GetType());
                foreach (Transform child in s.transform.children) Copy(child.gameObject, c.transform);
                return c;
            }
            GameObject root = Copy(source, null);
            foreach (var kv in map.ToList())
                if (kv.Key is Component k) CopyFields(k, kv.Value, map);
            return root;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized)
                        f.SetValue(target, Remap(f.GetValue(source), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) nl.Add(Remap(e, map));
                    return nl;
            }
            Type t = v.GetType();
            // Class instances other than arrays and generic lists are shared with the original,
            // not copied, unlike Unity, which copies serializable class fields into the clone.
            if (!t.IsValueType || t.IsPrimitive || t.IsEnum || t.Namespace == "UnityEngine") return v;
            object copy = RuntimeHelpers.GetObjectValue(v);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
