// Stand-in for Unity's object model: Object (Instantiate, Destroy, null semantics), GameObject, Component,
// Behaviour, MonoBehaviour (Awake/Start/Update/FixedUpdate/LateUpdate, coroutines), Transform, Resources,
// and the frame loop that the host drives with FrameLoop.Tick.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_live = new List<Object>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name = "";

        public Object()
        {
            s_live.Add(this);
        }

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // --- Instantiate ---

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            return Clone(original, parent, worldPositionStays, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, true, position, rotation);
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (source == null)
            {
                // Only GameObjects and components can be cloned here, while Unity also
                // instantiates other objects such as materials and ScriptableObjects.
                throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneHierarchy(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            Transform st = source.transform;
            Vector3 worldPos = position ?? st.position;
            Quaternion worldRot = rotation ?? st.rotation;
            if (parent != null)
            {
                t.SetParentInternal(parent);
            }
            if (position.HasValue || worldPositionStays || parent == null)
            {
                t.position = worldPos;
                t.rotation = worldRot;
            }
            GameObject.Wake(copy);
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.m_activeSelf = src.m_activeSelf;
            go.layer = src.layer;
            Transform t = go.transform, st = src.transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            map[src] = go;
            map[st] = t;
            foreach (Component comp in src.m_components)
            {
                if (comp is Transform)
                {
                    continue;
                }
                var c = (Component)Activator.CreateInstance(comp.GetType(), true);
                c.m_gameObject = go;
                go.m_components.Add(c);
                map[comp] = c;
            }
            foreach (Transform child in st.m_children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.m_parent = t;
                t.m_children.Add(cc.transform);
            }
            return go;
        }

        // Engine types keep their whole state; scripts copy their public fields, as Unity serializes them.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(object) && type != typeof(Object); type = type.BaseType)
            {
                bool engine = type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine || (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    object value = f.GetValue(from);
                    if (TryCopyValue(value, map, out object copied))
                    {
                        f.SetValue(to, copied);
                    }
                }
            }
        }

        static bool TryCopyValue(object value, Dictionary<object, object> map, out object copied)
        {
            copied = value;
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            if (value is Object o)
            {
                copied = map.TryGetValue(o, out object m) ? m : o;
                return true;
            }
            if (map.TryGetValue(value, out object known))
            {
                copied = known;
                return true;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array result = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = result;
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopyValue(array.GetValue(i), map, out object e);
                    result.SetValue(e, i);
                }
                copied = result;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var result = (IList)Activator.CreateInstance(type);
                map[value] = result;
                foreach (object item in (IList)value)
                {
                    TryCopyValue(item, map, out object e);
                    result.Add(e);
                }
                copied = result;
                return true;
            }
            if (type.Namespace != null && type.Namespace.StartsWith("System") || value is Delegate)
            {
                return false;
            }
            // Any class outside the System namespaces is deep-copied here, with or without
            // [Serializable], and shared references stay shared through map. Unity copies only
            // [Serializable] classes and, without SerializeReference, turns shared references into
            // separate copies.
            object data = RuntimeHelpers.GetUninitializedObject(type);
            map[value] = data;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (TryCopyValue(f.GetValue(value), map, out object e))
                    {
                        f.SetValue(data, e);
                    }
                }
            }
            copied = data;
            return true;
        }

        // --- Destroy ---

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.SetParentInternal(null);
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                // Unity reports an error when asked to destroy a Transform, while here the call is
                // silently ignored.
                if (c is Transform)
                {
                    return;
                }
                c.m_gameObject.m_components.Remove(c);
                c.MarkDestroyed();
            }
            else
            {
                obj.MarkDestroyed();
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToList())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component c in go.m_components)
            {
                c.MarkDestroyed();
            }
            go.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            s_live.Remove(this);
        }

        internal static void DestroyPending()
        {
            Object[] pending = s_pendingDestroy.ToArray();
            s_pendingDestroy.Clear();
            foreach (Object o in pending)
            {
                DestroyImmediate(o);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            // Unity accepts only root GameObjects here and warns otherwise, while this code keeps
            // alive the whole hierarchy that contains the target.
            go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.s_live.OfType<T>().Where(o => o != null).ToArray();
        }
    }

    public enum PrimitiveType
    {
        Sphere
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_dontDestroyOnLoad;
        // Set on the game's prefab assets: they are not in the scene, so their scripts never wake.
        [NonSerialized] internal bool m_isPrefabAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
        }

        public int layer { get; set; }

        public Transform transform
        {
            get { return (Transform)m_components[0]; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool inScene
        {
            get { return !transform.root.gameObject.m_isPrefabAsset; }
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            // Unity also sends OnEnable or OnDisable here, while this code only sets the flag and
            // runs any pending Awake.
            Wake(this);
        }

        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy || !go.inScene)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_awoken && !mb.m_destroyed)
                {
                    mb.m_awoken = true;
                    mb.Call(MonoBehaviour.AwakeIdx);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            c.OnAdded();
            if (c is MonoBehaviour mb && activeInHierarchy && inScene)
            {
                mb.m_awoken = true;
                mb.Call(MonoBehaviour.AwakeIdx);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return m_components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public Component GetComponent(string type)
        {
            return m_components.FirstOrDefault(c => c.GetType().Name == type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return m_components.OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.m_components.OfType<T>());
            foreach (Transform child in go.transform.m_children)
            {
                Collect(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, while Unity's GetComponentInParent by default
            // returns components only from active GameObjects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateSphere(0.5f, 24, 16);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader("Standard")) { name = "Default-Material" };
            go.AddComponent<SphereCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject
        {
            get
            {
                if (m_destroyed)
                {
                    throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                }
                return m_gameObject;
            }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return m_gameObject.name; }
            set { m_gameObject.name = value; }
        }

        internal virtual void OnAdded()
        {
        }

        public T GetComponent<T>()
        {
            return m_gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_gameObject.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_gameObject.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return m_gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_gameObject.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            // Setting this sends no OnEnable or OnDisable, unlike Unity.
            set { m_enabled = value; }
        }

    }

    public class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal float m_resumeAt;
        internal int m_frame;
    }

    public class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal const int AwakeIdx = 0, StartIdx = 1, FixedUpdateIdx = 2, UpdateIdx = 3, LateUpdateIdx = 4;
        /// <summary>
        /// Only these five messages are ever sent; OnEnable, OnDisable, OnDestroy and the collision
        /// and trigger messages that Unity sends have no counterpart here.
        /// </summary>
        static readonly string[] s_messages = { "Awake", "Start", "FixedUpdate", "Update", "LateUpdate" };
        static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_started;

        public MonoBehaviour()
        {
            s_all.Add(this);
        }

        internal void Call(int message)
        {
            if (!s_methods.TryGetValue(GetType(), out MethodInfo[] methods))
            {
                methods = s_messages.Select(Find).ToArray();
                s_methods[GetType()] = methods;
            }
            if (methods[message] == null)
            {
                return;
            }
            try
            {
                methods[message].Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        MethodInfo Find(string message)
        {
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { m_owner = this, m_routine = routine };
            if (Step(co))
            {
                s_coroutines.Add(co);
            }
            return co;
        }

        static bool Step(Coroutine co)
        {
            bool more;
            try
            {
                more = co.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            co.m_frame = Time.frameCount;
            // Only WaitForSeconds delays resumption; any other yielded value, including a nested
            // IEnumerator or Coroutine that Unity would wait for, resumes on the next frame.
            co.m_resumeAt = co.m_routine.Current is WaitForSeconds w ? Time.time + w.m_seconds : 0f;
            return more;
        }

        internal static void StepCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner == null || !co.m_owner.gameObject.activeInHierarchy)
                {
                    s_coroutines.Remove(co);
                }
                else if (co.m_frame < Time.frameCount && Time.time >= co.m_resumeAt && !Step(co))
                {
                    s_coroutines.Remove(co);
                }
            }
        }

        internal bool Runs
        {
            get { return !m_destroyed && m_awoken && enabled && gameObject.activeInHierarchy; }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime { get; internal set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        Return,
        Keypad1,
        Keypad2,
        Keypad3,
        Keypad4,
        Keypad6,
        Keypad8,
        KeypadEnter
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        // Host side: the key counts as pressed during the next frame.
        public static void PressKey(KeyCode key)
        {
            s_down.Add(key);
        }

        internal static void EndFrame()
        {
            s_down.Clear();
        }
    }

    // The engine's player loop, driven by the host: one call per frame.
    public static class FrameLoop
    {
        public static void Tick(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            // FixedUpdate runs exactly once per Tick with the frame's delta, while Unity runs it
            // zero or more times per frame at a fixed step.
            Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] all = MonoBehaviour.s_all.ToArray();
            foreach (MonoBehaviour mb in all)
            {
                if (mb.Runs && !mb.m_started)
                {
                    mb.m_started = true;
                    mb.Call(MonoBehaviour.StartIdx);
                }
            }
            Run(all, MonoBehaviour.FixedUpdateIdx);
            Run(all, MonoBehaviour.UpdateIdx);
            MonoBehaviour.StepCoroutines();
            ParticleSystem.s_all.RemoveAll(ps => ps.m_destroyed);
            foreach (ParticleSystem ps in ParticleSystem.s_all.ToArray())
            {
                if (ps.gameObject.activeInHierarchy && ps.gameObject.inScene)
                {
                    ps.Simulate(deltaTime);
                }
            }
            Run(all, MonoBehaviour.LateUpdateIdx);
            Object.DestroyPending();
            MonoBehaviour.s_all.RemoveAll(mb => mb.m_destroyed);
            Input.EndFrame();
        }

        static void Run(MonoBehaviour[] all, int message)
        {
            foreach (MonoBehaviour mb in all)
            {
                if (mb.Runs && mb.m_started)
                {
                    mb.Call(message);
                }
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] internal Vector3 m_localPosition;
        [NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 m_localScale = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return m_parent == null ? this : m_parent.root; }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToList().GetEnumerator();
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            SetParentInternal(parent);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            GameObject.Wake(gameObject);
        }

        internal void SetParentInternal(Transform parent)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
        }

        static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, point);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(p.x, m_localScale.x), Div(p.y, m_localScale.y), Div(p.z, m_localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }
    }
}
