// Stand-in for Unity's scene graph (UnityEngine.Object, GameObject, Component, Transform, MonoBehaviour):
// written from the game's callers. It keeps the state the game reads back and runs no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj) { if (obj) Host.pendingDestroy.Add(obj); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return Host.Clone(go, parent) as T;
            if (original is Component c) return Host.Clone(c.gameObject, parent).GetComponent(c.GetType()) as T;
            // Anything other than a GameObject or a component throws in this stub, unlike Unity,
            // which can clone any Object, such as a Material.
            throw new ArgumentException("Only GameObjects and components can be instantiated: " + original);
        }

        /// <summary>
        /// The sort mode is ignored, so results come in scene order even for InstanceID, which
        /// Unity sorts by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in Host.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
            if (typeof(T) == typeof(GameObject))
                foreach (var go in Host.SceneObjects()) if (go.activeInHierarchy && go is T t) found.Add(t);
            return found.ToArray();
        }
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.InstanceID).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool active = true;
        public Transform transform { get; internal set; }
        /// <summary>
        /// Any string is taken as a tag in this stub; Unity throws when a tag is set that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as a layer here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components) if (type != typeof(Transform)) AddComponent(type);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transform = new Transform();
            Attach(transform);
            if (!asset) Host.Register(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy) Host.Activated(this);
        }

        internal void Attach(Component c) { c.gameObject = this; components.Add(c); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform existing) return existing;
                var rect = new RectTransform();
                rect.TakeOver(transform);
                return rect;
            }
            foreach (RequireComponent need in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(need.m_Type0) == null) AddComponent(need.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b) Host.Added(b);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (var child in transform.children.ToArray()) child.gameObject.Collect(found, includeInactive);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>
        /// The whole argument is compared with the object's name, so a path like "Parent/Child"
        /// finds nothing here; Unity walks such a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            Host.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.mesh = type;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                // Cylinders fall to this default case and get a MeshCollider here; Unity gives its
                // cylinder primitive a CapsuleCollider. No MeshFilter is added either, unlike
                // Unity.
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// enabled is a plain flag in this stub, so changing it calls no OnEnable or OnDisable, as
        /// Unity does for a MonoBehaviour.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 storedPosition, storedScale = Vector3.one;
        internal Quaternion storedRotation = Quaternion.identity;

        public virtual Vector3 localPosition { get => storedPosition; set => storedPosition = value; }
        public virtual Vector3 localScale { get => storedScale; set => storedScale = value; }
        public Quaternion localRotation { get => storedRotation; set => storedRotation = value; }
        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// Scale is applied per axis before rotation, using the whole chain's lossyScale. Under a
        /// non-uniformly scaled parent, a rotated child therefore lands where Unity's full
        /// matrices, which keep the skew, would not put it.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(rotation) * (point - position);
            var s = lossyScale;
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }
        public void LookAt(Vector3 target) { if (target != position) rotation = Quaternion.LookRotation(target - position); }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position, scale = lossyScale; Quaternion turn = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            rotation = turn; position = world;
            var ps = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
        }
        /// <summary>
        /// A root transform keeps its place here; Unity moves a root object to the end of the
        /// scene's root order.
        /// </summary>
        public void SetAsLastSibling() { if (parent == null) return; parent.children.Remove(this); parent.children.Add(this); }

        public Transform Find(string path)
        {
            Transform at = this;
            foreach (var part in path.Split('/'))
            {
                at = at.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (at == null) return null;
            }
            return at;
        }

        internal virtual void CopyTo(Transform target)
        {
            target.storedPosition = storedPosition; target.storedRotation = storedRotation; target.storedScale = storedScale;
        }

        /// <summary>Moves this transform's place in the tree onto another one (used when a RectTransform replaces a Transform).</summary>
        internal void TakeOver(Transform old)
        {
            var go = old.gameObject;
            storedPosition = old.storedPosition; storedRotation = old.storedRotation; storedScale = old.storedScale;
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (var child in children) child.parentTransform = this;
            go.components[go.components.IndexOf(old)] = this;
            gameObject = go; go.transform = this;
            old.destroyed = true;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds; float until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get { if (until < 0) until = Time.realtimeSinceStartup + seconds; return Time.realtimeSinceStartup < until; }
        }
    }
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    /// <summary>Calls a MonoBehaviour's message methods (Awake, Start, Update, ...) as Unity does, by name.</summary>
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Find(Type type, string name)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                return cache[(type, name)] = m;
            }
        }
        internal static object Send(MonoBehaviour b, string name)
        {
            var m = Find(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }
    }
}
