// Stand-in for the Unity engine: objects, components, messages, coroutines, time, scenes and the
// host loop. Plain: only what the game's scripts, example/ and tests/ call, written from those callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object compares equal to null, as in Unity; ?. and ?? still see real null only.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject || obj is Component) Host.ScheduleDestroy(obj, Time.time + t);
            else obj.destroyed = true;
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.DestroyNow();
            else if (!(obj is null)) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj is Component c ? c.gameObject : obj as GameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, true, position, rotation);

        private static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            // Objects that are neither GameObjects nor components, such as ScriptableObjects, get
            // only a shallow member copy here. Reference fields such as lists stay shared with the
            // original, and the name gets no (Clone) suffix. Unity's Instantiate copies their
            // serialized fields and appends (Clone).
            if (source == null) return (T)original.MemberwiseClone();

            var map = new Dictionary<Object, Object>();
            GameObject copy = GameObject.CloneHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParentSilently(parent);
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            copy.Activate();
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (T found in Find<T>()) return found;
            return null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => new List<T>(Find<T>()).ToArray();

        private static IEnumerable<T> Find<T>() where T : Object
        {
            foreach (GameObject go in GameObject.All)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T self) yield return self;
                foreach (Component c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }
    }

    /// <summary>
    /// These enums hold only the members their callers use. Unity's versions have more, such as
    /// Space.World, PrimitiveType.Capsule and CursorLockMode.Confined.
    /// </summary>
    public enum FindObjectsSortMode { None }
    public enum PrimitiveType { Sphere, Cylinder, Cube, Plane }
    public enum Space { Self }
    public enum CursorLockMode { None, Locked }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            // Names the new asset after its type, whereas Unity's CreateInstance leaves the name
            // empty.
            asset.name = typeof(T).Name;
            Serialization.FillSerializableFields(asset);
            return asset;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal int createdFrame;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        /// <summary>Called by AddComponent right after the component is attached, before Awake.</summary>
        internal virtual void OnAdded() { }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public bool CompareTag(string tagName) => owner.CompareTag(tagName);

        internal void DestroyNow()
        {
            // Destroying a Transform does nothing and reports nothing here, while Unity logs an
            // error that the Transform cannot be destroyed.
            if (destroyed || this is Transform) return;
            if (this is Behaviour b && b.enabled && owner.activeInHierarchy && owner.IsLive) Messages.Send(this, "OnDisable");
            if (this is MonoBehaviour mb)
            {
                mb.coroutines.Clear();
                if (mb.awakened) Messages.Send(this, "OnDestroy");
            }
            destroyed = true;
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!(this is MonoBehaviour mb) || !owner.IsLive || !owner.activeInHierarchy) return;
                if (value && !mb.awakened) return;
                Messages.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awakened;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!owner.activeInHierarchy || !owner.IsLive)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(routine);
            coroutines.Add(co);
            co.Advance();
            if (co.done) coroutines.Remove(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    public sealed class Coroutine
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int lastFrame;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
            lastFrame = Time.frameCount;
        }

        /// <summary>Runs the routine up to its next yield, once per frame at most.</summary>
        internal void Advance()
        {
            lastFrame = Time.frameCount;
            while (!done)
            {
                if (waitingOn is WaitForSeconds w && Time.time < w.until) return;
                if (waitingOn is WaitForSecondsRealtime r && Time.unscaledTime < r.until) return;
                if (waitingOn is Coroutine other && !other.done) return;
                waitingOn = null;

                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested) { stack.Push(nested); continue; }
                if (yielded is WaitForSeconds ws) ws.until = Time.time + ws.seconds;
                if (yielded is WaitForSecondsRealtime wr) wr.until = Time.unscaledTime + wr.seconds;
                // Any other yielded value, null included, resumes on the next frame. Unity's other
                // yield instructions, such as WaitForEndOfFrame or WaitForFixedUpdate, get no
                // special timing in this stub.
                waitingOn = yielded;
                return;
            }
        }

        internal bool DueThisFrame => lastFrame < Time.frameCount;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        internal bool isPrefabRoot;
        private bool active = true;
        private Transform ownTransform;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when the tag is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform => ownTransform;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownTransform = Attach(new Transform());
            all.Add(this);
            foreach (Type type in components) AddComponent(type);
        }

        /// <summary>Live scene objects (active or not), in creation order; prefabs and destroyed ones left out.</summary>
        internal static IEnumerable<GameObject> All
        {
            get
            {
                foreach (GameObject go in all.ToArray())
                    if (go.IsLive) yield return go;
            }
        }

        internal bool IsLive => !destroyed && !transform.root.gameObject.isPrefabRoot;

        /// <summary>
        /// A tag that is not defined just gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in All)
                if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only the mesh's name and bounds are set, whereas Unity's primitives carry full
            // vertex data.
            Mesh mesh = new Mesh { name = type.ToString() };
            mesh.bounds = type == PrimitiveType.Plane
                ? new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f))
                : new Bounds(Vector3.zero, type == PrimitiveType.Cube || type == PrimitiveType.Sphere ? Vector3.one : new Vector3(1f, 2f, 1f));
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Plane) go.AddComponent<MeshCollider>().sharedMesh = mesh;
            else go.AddComponent<CapsuleCollider>();
            return go;
        }

        public bool CompareTag(string tagName) => tag == tagName;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return EnsureRectTransform();
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);

            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Serialization.FillSerializableFields(component);
            component.OnAdded();
            if (IsLive && activeInHierarchy && !Host.Building && component is MonoBehaviour mb) Messages.Awaken(mb);
            return component;
        }

        private T Attach<T>(T component) where T : Component
        {
            component.owner = this;
            component.createdFrame = Time.frameCount;
            components.Add(component);
            return component;
        }

        /// <summary>Swaps the plain Transform for a RectTransform, as UI objects have.</summary>
        internal RectTransform EnsureRectTransform()
        {
            if (ownTransform is RectTransform existing) return existing;
            var rect = new RectTransform { owner = this, createdFrame = ownTransform.createdFrame };
            rect.TakeOver(ownTransform);
            components[components.IndexOf(ownTransform)] = rect;
            ownTransform = rect;
            return rect;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t) found.Add(t);
            foreach (Transform child in go.transform.children.ToArray())
                Collect(child.gameObject, includeInactive, found);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (IsLive && was != activeInHierarchy) Messages.ActivationChanged(this, !was);
        }

        /// <summary>Sends Awake and OnEnable through a new hierarchy (Instantiate, scene build).</summary>
        internal void Activate()
        {
            if (IsLive && activeInHierarchy) Messages.ActivationChanged(this, true);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            if (IsLive && activeInHierarchy) Messages.ActivationChanged(this, false);
            DestroyHierarchy(this);
            transform.SetParentSilently(null);
        }

        private static void DestroyHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    mb.coroutines.Clear();
                    if (mb.awakened && go.IsLive) Messages.Send(mb, "OnDestroy");
                }
            foreach (Transform child in go.transform.children.ToArray())
                DestroyHierarchy(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            all.Remove(go);
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CloneObjects(source, map, pairs);
            foreach (var (from, to) in pairs) Serialization.CopyFields(from, to, map);
            return copy;
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = copy;
            if (source.transform is RectTransform) copy.EnsureRectTransform();
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                map[c] = clone;
                pairs.Add((c, clone));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneObjects(child.gameObject, map, pairs);
                childCopy.transform.SetParentSilently(copy.transform);
            }
            return copy;
        }

        internal static void DestroyAll(bool keepPersistent)
        {
            foreach (GameObject go in all.ToArray())
            {
                if (go.destroyed || go.transform.parent != null) continue;
                if (keepPersistent && (go.keepOnLoad || go.isPrefabRoot)) continue;
                go.DestroyNow();
            }
        }

        internal void SendToBehaviours(string method, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed) Messages.Send(mb, method, arg);
        }
    }

    /// <summary>Finds and calls the engine's messages by name, private methods too.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();

        private static MethodInfo Lookup(Type type, string method, int argCount)
        {
            if (cache.TryGetValue((type, method, argCount), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == method && m.GetParameters().Length == argCount && m.ReturnType == typeof(void)) { found = m; break; }
                if (found != null) break;
            }
            cache[(type, method, argCount)] = found;
            return found;
        }

        internal static void Send(Component c, string method, object arg = null)
        {
            MethodInfo m = arg != null ? Lookup(c.GetType(), method, 1) ?? Lookup(c.GetType(), method, 0) : Lookup(c.GetType(), method, 0);
            if (m == null) return;
            try
            {
                m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException.GetType().Name} in {c.GetType().Name}.{method}: {e.InnerException.Message}\n{e.InnerException.StackTrace}");
            }
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            mb.awakened = true;
            Send(mb, "Awake");
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        /// <summary>Awake/OnEnable or OnDisable through a hierarchy whose active state changed.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive, bool root = true)
        {
            if (go.destroyed || Host.Building || (!root && !go.activeSelf)) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (nowActive)
                {
                    if (!mb.awakened) Awaken(mb);
                    else if (mb.enabled) Send(mb, "OnEnable");
                }
                else
                {
                    if (mb.enabled && mb.awakened) Send(mb, "OnDisable");
                    mb.coroutines.Clear();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                ActivationChanged(child.gameObject, nowActive, false);
        }

        /// <summary>Awake and OnEnable for a scene's new objects once its builder has set their fields.</summary>
        internal static void AwakenPending(GameObject go)
        {
            if (!go.activeSelf) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.awakened && !mb.destroyed) Awaken(mb);
            foreach (Transform child in go.transform.children.ToArray())
                AwakenPending(child.gameObject);
        }

        internal static void StartPending()
        {
            foreach (GameObject go in GameObject.All)
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.started && mb.awakened && c.createdFrame < Time.frameCount && mb.isActiveAndEnabled)
                        pendingStart.Add(mb);
            foreach (MonoBehaviour mb in pendingStart)
            {
                if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            pendingStart.Clear();
        }

        /// <summary>Calls a per-frame message on every started, enabled behaviour of an active object.</summary>
        internal static void Broadcast(string method)
        {
            foreach (GameObject go in GameObject.All)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.started && !mb.destroyed && mb.isActiveAndEnabled && Lookup(c.GetType(), method, 0) != null)
                        Send(mb, method);
            }
        }

        internal static void RunCoroutines()
        {
            foreach (GameObject go in GameObject.All)
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.coroutines.Count == 0) continue;
                    foreach (Coroutine co in mb.coroutines.ToArray())
                    {
                        if (co.done || !co.DueThisFrame || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                        try
                        {
                            co.Advance();
                        }
                        catch (Exception e)
                        {
                            co.done = true;
                            Debug.LogError($"{e.GetType().Name} in a coroutine of {mb.GetType().Name}: {e.Message}\n{e.StackTrace}");
                        }
                        if (co.done) mb.coroutines.Remove(co);
                    }
                }
        }
    }

    /// <summary>Copies serialized fields as Unity's serializer does for Instantiate and new assets.</summary>
    internal static class Serialization
    {
        private static bool IsEngineBookkeeping(FieldInfo f) =>
            f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(MonoBehaviour);

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || IsEngineBookkeeping(f)) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        /// <summary>A serializable class field (a UnityEvent) is never left null.</summary>
        internal static void FillSerializableFields(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !t.IsArray
                    && ((t.Attributes & TypeAttributes.Serializable) != 0 || typeof(Events.UnityEventBase).IsAssignableFrom(t)) && t.GetConstructor(Type.EmptyTypes) != null)
                    f.SetValue(target, Activator.CreateInstance(t));
            }
        }

        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform ft) { ((Transform)to).CopyLocal(ft); return; }
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copyArray = (Array)array.Clone();
                for (int i = 0; i < copyArray.Length; i++) copyArray.SetValue(Remap(copyArray.GetValue(i), map), i);
                return copyArray;
            }
            if (value is Array plain) return plain.Clone();
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copyList = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copyList.Add(Remap(item, map));
                return copyList;
            }
            // Other reference values, such as instances of [Serializable] classes or UnityEvents,
            // end up shared between original and clone. Unity's serializer gives the clone its own
            // copies.
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// A null message passes null on to Output, while Unity's console shows the text Null.
        /// </summary>
        public static void Log(object message) => Host.Output?.Invoke(message?.ToString());
        public static void LogWarning(object message) => Host.Output?.Invoke("Warning: " + message);
        public static void LogError(object message) => Host.Output?.Invoke("Error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// Only sets a flag that stops Host.Run from stepping more frames; Unity closes the player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// The host's side: registers scene builders, runs frames and makes prefabs for example/ and tests/.
    /// </summary>
    public static partial class Host
    {
        public const float FrameSeconds = 1f / 60f;

        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<(Object target, float due)> pendingDestroys = new List<(Object, float)>();
        private static string pendingScene;
        private static float fixedTimeOwed;
        private static double realSeconds;
        private static double gameSeconds;
        private static bool initialized;

        /// <summary>Where Debug.Log writes its lines.</summary>
        public static Action<string> Output = Console.WriteLine;
        public static bool QuitRequested { get; internal set; }
        internal static bool Building { get; private set; }

        public static void RegisterScene(string name, Action build) => builders[name] = build;

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods once, then loads the first scene.</summary>
        public static void Start(string scene)
        {
            if (!initialized)
            {
                initialized = true;
                Random.InitState(1);
                foreach (Action build in builders.Values) RunInitializers(build.Method.DeclaringType.Assembly);
            }
            LoadNow(scene);
        }

        private static void RunInitializers(Assembly host)
        {
            var seen = new HashSet<string>();
            foreach (AssemblyName reference in host.GetReferencedAssemblies())
            {
                if (!seen.Add(reference.FullName)) continue;
                foreach (Type type in Assembly.Load(reference).GetTypes())
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && !ranInitializers.Contains(m))
                        {
                            ranInitializers.Add(m);
                            m.Invoke(null, null);
                        }
            }
        }

        private static readonly HashSet<MethodInfo> ranInitializers = new HashSet<MethodInfo>();

        /// <summary>One frame: Start, fixed steps with physics, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameSeconds;
            float scaled = FrameSeconds * Time.timeScale;
            // Kept in double so sixty frames make one second exactly, not nearly.
            realSeconds += 1.0 / 60.0;
            gameSeconds += scaled;
            Time.unscaledTime = (float)realSeconds;
            Time.time = (float)gameSeconds;

            Messages.StartPending();

            fixedTimeOwed += scaled;
            while (fixedTimeOwed >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTimeOwed -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Messages.Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }

            Time.deltaTime = scaled;
            Messages.Broadcast("Update");
            Messages.RunCoroutines();
            Messages.Broadcast("LateUpdate");
            EndOfFrame();
        }

        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameSeconds);
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>A GameObject kept outside every scene; objects parented under it belong to it.</summary>
        public static GameObject MakePrefab(string name) => new GameObject(name) { isPrefabRoot = true };

        /// <summary>Unloads everything and sets the engine back to its start, for tests.</summary>
        public static void Reset()
        {
            GameObject.DestroyAll(false);
            pendingDestroys.Clear();
            pendingScene = null;
            fixedTimeOwed = 0f;
            realSeconds = gameSeconds = 0.0;
            initialized = false;
            ranInitializers.Clear();
            QuitRequested = false;
            Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SceneManagement.SceneManager.Reset();
            InputState.Reset();
        }

        internal static void ScheduleDestroy(Object target, float due) => pendingDestroys.Add((target, due));

        internal static void RequestLoad(string scene) => pendingScene = scene;

        private static void EndOfFrame()
        {
            foreach (var (target, due) in pendingDestroys.ToArray())
            {
                if (due > Time.time) continue;
                pendingDestroys.Remove((target, due));
                Object.DestroyImmediate(target);
            }
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadNow(scene);
            }
        }

        private static void LoadNow(string scene)
        {
            GameObject.DestroyAll(true);
            pendingDestroys.RemoveAll(p => p.target == null);
            SceneManagement.SceneManager.SetActive(scene);
            // Like a scene file, the builder sets every field before any Awake runs.
            Building = true;
            try
            {
                if (builders.TryGetValue(scene, out Action build)) build();
                else Debug.LogError($"Scene '{scene}' couldn't be loaded because it has not been added to the build settings.");
            }
            finally
            {
                Building = false;
            }
            foreach (GameObject go in GameObject.All)
                if (go.transform.parent == null) Messages.AwakenPending(go);
            SceneManagement.SceneManager.RaiseLoaded(scene);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.RemoveAll(l => l == call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    /// <summary>
    /// Additive loading is absent, so every load replaces the scene as LoadSceneMode.Single does in
    /// Unity.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static string active = "";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName);

        public static Scene GetActiveScene() => new Scene { name = active };

        internal static void SetActive(string scene) => active = scene;

        internal static void RaiseLoaded(string scene) => sceneLoaded?.Invoke(new Scene { name = scene }, LoadSceneMode.Single);

        internal static void Reset()
        {
            active = "";
            sceneLoaded = null;
        }
    }
}
