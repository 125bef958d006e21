// Stand-in for the Unity engine: objects, components, transforms, messages, coroutines and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        public static Object Instantiate(Object original) => Cloner.Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);
        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset;
        bool active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            transform = new Transform();
            transform.go = this;
            components.Add(transform);
            if (!asset) Engine.scene.Add(this);
        }

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parentT is null || transform.parentT.go.activeInHierarchy);
        internal bool live => !destroyed && !asset;
        internal void SetActiveSilently(bool value) => active = value;

        public void SetActive(bool value)
        {
            if (active == value) return;
            var subtree = new List<(GameObject go, bool was)>();
            transform.Walk(t => subtree.Add((t.go, t.go.activeInHierarchy)));
            active = value;
            foreach (var (go, was) in subtree)
            {
                bool now = go.activeInHierarchy;
                if (was && !now) go.Deactivated();
                else if (!was && now) go.Activated();
            }
        }

        /// <summary>
        /// Activation here only sends Awake and queues Start; Unity also sends OnEnable, and
        /// OnDisable on deactivation, which this stub never sends.
        /// </summary>
        internal void Activated()
        {
            if (asset || Engine.building) return;
            foreach (Component c in components.ToArray())
                Engine.AwakeAndQueueStart(c);
        }

        void Deactivated()
        {
            foreach (Component c in components)
                c.OnDeactivate();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddComponentSilently(componentType);
            if (activeInHierarchy && !asset && !Engine.building) Engine.AwakeAndQueueStart(c);
            return c;
        }

        internal Component AddComponentSilently(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            return c;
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

        public void SendMessage(string methodName) => Messages.Send(this, methodName, null, false, true);
        public void SendMessage(string methodName, object value) => Messages.Send(this, methodName, value, true, true);

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.scene)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, started;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);

        internal virtual bool CanStart => true;
        internal virtual void EngineStart() { }
        internal virtual void OnDeactivate() { }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value && awoken && !started && go.activeInHierarchy) Engine.QueueStart(this);
            }
        }

        internal override bool CanStart => isEnabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.StartCoroutine(co);
            return co;
        }

        internal override void OnDeactivate() => Engine.StopCoroutines(this);

        internal override void EngineStart() => Messages.Call(this, "Start");
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Step()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Engine.ReportException(e); more = false; }
            if (!more) { done = true; return; }
            resumeFrame = Time.frameCount + 1;
            // Any yielded value other than WaitForSeconds resumes on the next frame here,
            // including a yielded Coroutine, which Unity would wait on until it finishes.
            resumeTime = routine.Current is WaitForSeconds w ? Time.currentTime + w.seconds : 0;
        }

        internal bool Ready => Time.frameCount >= resumeFrame && Time.currentTime >= resumeTime;
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => localPos; set { localPos = value; Moved(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Moved(); } }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 lossyScale => parentT is null ? localScl : Vector3.Scale(parentT.lossyScale, localScl);

        public Vector3 position
        {
            get => parentT is null ? localPos : parentT.TransformPoint(localPos);
            set { SetWorldPosition(value); Moved(); }
        }

        public Quaternion rotation
        {
            get => parentT is null ? localRot : parentT.rotation * localRot;
            set { SetWorldRotation(value); Moved(); }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        internal void SetWorldPosition(Vector3 p) => localPos = parentT is null ? p : parentT.InverseTransformPoint(p);
        internal void SetWorldRotation(Quaternion q) => localRot = parentT is null ? q : Quaternion.Inverse(parentT.rotation) * q;

        void Moved() => go.GetComponent<Rigidbody>()?.WakeUp();

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentT is null ? local : parentT.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(parentT is null)) p = parentT.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (Transform t = p; !(t is null); t = t.parentT)
                if (ReferenceEquals(t, this)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                SetWorldPosition(wp);
                SetWorldRotation(wr);
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (!(p is null) && p.go.asset && !go.asset)
                Walk(t => { t.go.asset = true; Engine.scene.Remove(t.go); });
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex()
        {
            if (!(parentT is null)) return parentT.children.IndexOf(this);
            int i = 0;
            foreach (GameObject g in Engine.scene)
            {
                if (ReferenceEquals(g, go)) return i;
                if (g.transform.parentT is null) i++;
            }
            return 0;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.go.name == part);
                if (t is null) return null;
            }
            return t;
        }

        internal void Walk(Action<Transform> visit)
        {
            visit(this);
            foreach (Transform c in children.ToArray()) c.Walk(visit);
        }
    }

    static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        // [0]: the method without parameters, [1]: the one with one parameter (most derived wins).
        static MethodInfo[] Lookup(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            found = new MethodInfo[2];
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n < 2 && found[n] == null && !m.ContainsGenericParameters) found[n] = m;
                }
            cache[(type, name)] = found;
            return found;
        }

        internal static bool Has(Component c, string name)
        {
            MethodInfo[] m = Lookup(c.GetType(), name);
            return m[0] != null || m[1] != null;
        }

        internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
        {
            if (!(c is MonoBehaviour)) return false;
            MethodInfo[] m = Lookup(c.GetType(), name);
            MethodInfo method = hasArg && m[1] != null ? m[1] : m[0];
            if (method == null) return false;
            try { method.Invoke(c, method.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Engine.ReportException(e.InnerException); }
            catch (ArgumentException e) { Engine.ReportException(e); }
            return true;
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg, bool requireReceiver)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
                if (!c.destroyed && Call(c, name, arg, hasArg)) received = true;
            if (!received && requireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }

    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            switch (original)
            {
                case GameObject g: return CloneGameObject(g);
                case Component c:
                    GameObject copy = CloneGameObject(c.go);
                    return copy.components[c.go.components.IndexOf(c)];
                case Material m: return new Material(m) { name = m.name + "(Clone)" };
                case null: throw new ArgumentException("The Object you want to instantiate is null.");
                default:
                    Object o = original.ShallowCopy();
                    o.name = original.name + "(Clone)";
                    return o;
            }
        }

        static GameObject CloneGameObject(GameObject original)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CopyTree(original, null, map, pairs);
            root.name = original.name + "(Clone)";
            root.transform.localPos = original.transform.position;
            root.transform.localRot = original.transform.rotation;
            foreach (var (from, to) in pairs)
                CopyFields(from, to, from.GetType(), map);
            if (!Engine.building)
                root.transform.Walk(t => { if (t.go.activeInHierarchy) t.go.Activated(); });
            return root;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            go.SetActiveSilently(src.activeSelf);
            Transform t = go.transform;
            t.parentT = parent;
            parent?.children.Add(t);
            t.localPos = src.transform.localPos;
            t.localRot = src.transform.localRot;
            t.localScl = src.transform.localScl;
            map[src] = go;
            map[src.transform] = t;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = go.AddComponentSilently(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform.children)
                CopyTree(child.go, t, map, pairs);
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == engineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!engineType && !Serializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == engineAssembly) return value;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, type, map);
            return clone;
        }
    }

    public static class Engine
    {
        public static Action<string> Output = Console.WriteLine;

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static bool building;
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<Component> pendingStart = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static string pendingLoad;

        public static string SceneName { get; private set; }
        public static IEnumerable<GameObject> Objects => scene.Where(g => !g.destroyed).ToList();

        public static void Print(string line) => Output?.Invoke(line);

        internal static void ReportException(Exception e) => Print("[exception] " + e);

        public static void RegisterScene(string name, Action builder) => builders[name] = builder;

        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        public static void SetTouches(params Touch[] touches) => Input.pending = touches ?? new Touch[0];

        public static void PressKey(KeyCode key) => Input.pendingKeys.Add(key);

        public static void Reset()
        {
            ClearScene();
            SceneName = null;
            pendingLoad = null;
            Time.Reset();
            Input.Clear();
            PlayerPrefs.Reload();
            Advertisements.Advertisement.isInitialized = false;
        }

        internal static void RequestLoad(string name) => pendingLoad = name;

        public static void LoadScene(string name)
        {
            if (!builders.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            Print("[scene] load " + name);
            ClearScene();
            SceneName = name;
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (GameObject go in scene.ToArray())
                if (go.activeInHierarchy) go.Activated();
        }

        static void ClearScene()
        {
            foreach (GameObject go in scene)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            scene.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            destroys.Clear();
        }

        internal static void AwakeAndQueueStart(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, "Awake");
            }
            if (!c.started && !c.destroyed && c.go.activeInHierarchy) QueueStart(c);
        }

        internal static void QueueStart(Component c)
        {
            if (!pendingStart.Contains(c)) pendingStart.Add(c);
        }

        internal static void StartCoroutine(Coroutine co)
        {
            co.Step();
            if (!co.done) coroutines.Add(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!(obj is null) && !obj.destroyed) destroys.Add((obj, Time.currentTime + t));
        }

        /// <summary>
        /// No OnDestroy message is sent here, nor when ClearScene drops a scene, unlike Unity.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                g.transform.parentT?.children.Remove(g.transform);
                g.transform.parentT = null;
                g.transform.Walk(t =>
                {
                    t.go.destroyed = true;
                    foreach (Component c in t.go.components)
                    {
                        c.destroyed = true;
                        c.OnDeactivate();
                    }
                    scene.Remove(t.go);
                });
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently ignored here, whereas Unity refuses it and
                // logs an error.
                if (c is Transform) return;
                c.go.components.Remove(c);
                c.destroyed = true;
                c.OnDeactivate();
            }
            else obj.destroyed = true;
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (d.due <= Time.currentTime + 1e-9)
                {
                    destroys.Remove(d);
                    DestroyNow(d.obj);
                }
        }

        static List<Component> Running()
        {
            var list = new List<Component>();
            foreach (GameObject go in scene)
                if (go.activeInHierarchy) list.AddRange(go.components);
            return list;
        }

        static bool Eligible(Component c) => !c.destroyed && c.started && c.CanStart && c.go.activeInHierarchy;

        internal static void Broadcast(string message)
        {
            foreach (Component c in Running())
                if (c is MonoBehaviour && Eligible(c) && Messages.Has(c, message)) Messages.Call(c, message);
        }

        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();

            foreach (Component c in pendingStart.ToArray())
            {
                pendingStart.Remove(c);
                if (c.destroyed || c.started || !c.CanStart || !c.go.activeInHierarchy) continue;
                c.started = true;
                c.EngineStart();
            }

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.currentTime + 1e-7)
            {
                Time.BeginFixedStep();
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Time.EndFixedStep();
            }

            Broadcast("Update");

            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (co.Ready) co.Step();
            }
            coroutines.RemoveAll(co => co.done);

            foreach (Component c in Running())
                if (c is Animation a && !a.destroyed && a.enabled && a.go.activeInHierarchy) a.Advance(Time.deltaTime);
            RunDestroys();

            Broadcast("LateUpdate");
            RunDestroys();

            Input.EndFrame();
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                LoadScene(name);
            }
        }

        public static void Run(float seconds)
        {
            double end = Time.currentTime + seconds;
            for (int n = 0; Time.currentTime < end - 1e-7; n++)
            {
                if (Time.timeScale <= 0f && n >= seconds * 60f) break;
                Frame();
            }
        }
    }
}
