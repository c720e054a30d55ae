/*
 * Stand-in for the Unity engine core (UnityEngine 4.6): objects, game objects, components, transforms,
 * engine messages by name, coroutines, Instantiate and Destroy. Plain and headless: no rendering.
 * The frame loop that drives it is Engine.RunFrame (Engine.cs).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        internal string m_Name = "";
        internal bool destroyed, dying;

        public string name
        {
            get { Component c = this as Component; return c != null ? c.gameObject.name : m_Name; }
            set { Component c = this as Component; if (c != null) c.gameObject.name = value; else m_Name = value; }
        }

        public int GetInstanceID() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool na = (object)a == null || a.destroyed, nb = (object)b == null || b.destroyed;
            if (na || nb) return na && nb;
            return (object)a == (object)b;
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            // Only a GameObject can be copied here, and any other object, a component included,
            // throws as if it were null. Unity also instantiates a component by copying its game
            // object and returning the copy's matching component.
            if (go == null) throw new ArgumentException("The Object you want to instantiate is null.");
            return Rt.Copy(go);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (obj != null) Rt.destroys.Add(new KeyValuePair<Object, double>(obj, Rt.now + t));
        }

        public static void DestroyImmediate(Object obj) { Rt.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go.keep = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            // Only components on objects active in the hierarchy are searched, so asking for the
            // GameObject type always gives null here. Unity's FindObjectOfType also finds game
            // objects themselves.
            foreach (Component c in Rt.Live()) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Component c in Rt.Live()) if (c is T) list.Add((T)(Object)c);
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool m_Active = true;
        internal bool asset;   // a registered prefab template (or a copy being built): never in the scene
        internal bool keep;    // DontDestroyOnLoad

        public GameObject(string name, params Type[] components)
        {
            m_Name = name;
            Rt.objects.Add(this);
            // Unity gives an object made by this constructor a plain Transform. Here every object,
            // prefab copies included, has a RectTransform, so a cast of its transform to
            // RectTransform never fails.
            RectTransform t = new RectTransform();   // every object gets a RectTransform (UI casts need it)
            t.m_GameObject = this;
            this.components.Add(t);
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.m_Parent;
                return m_Active && !asset && !destroyed && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Rt.Sync(this);
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            components.Add(c);
            if (c is ParticleSystem) AddComponent(typeof(Renderer));   // a particle system brings its renderer
            Rt.Sync(this);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            foreach (GameObject g in Rt.Subtree(this, !includeInactive))
                foreach (Component c in g.components) if (c is T && !c.destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        public void SendMessage(string methodName) { Message(methodName, null, false, 0); }
        public void SendMessage(string methodName, object value) { Message(methodName, value, true, 0); }
        public void SendMessageUpwards(string methodName) { Message(methodName, null, false, 1); }
        public void SendMessageUpwards(string methodName, object value) { Message(methodName, value, true, 1); }
        public void BroadcastMessage(string methodName) { Message(methodName, null, false, 2); }
        public void BroadcastMessage(string methodName, object value) { Message(methodName, value, true, 2); }

        // dir: 0 this object, 1 this and its parents, 2 this and its children. Inactive objects are skipped.
        void Message(string method, object value, bool hasValue, int dir)
        {
            List<GameObject> targets;
            if (dir == 2) targets = Rt.Subtree(this, true);
            else
            {
                targets = new List<GameObject>();
                targets.Add(this);
                if (dir == 1) for (Transform p = transform.m_Parent; p != null; p = p.m_Parent) targets.Add(p.gameObject);
            }
            bool found = false;
            foreach (GameObject g in targets) if (g.Deliver(method, value, hasValue)) found = true;
            // A message with no receiver only writes an info line here. Unity's default
            // RequireReceiver option logs it as an error.
            if (!found) Debug.Log("SendMessage " + method + " has no receiver! (" + name + ")");
        }

        internal bool Deliver(string method, object value, bool hasValue)
        {
            if (!activeInHierarchy) return false;
            bool found = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && !b.destroyed && Rt.Call(b, method, value, hasValue)) found = true;
            }
            return found;
        }

        public static GameObject Find(string name)
        {
            // Names are compared whole, so a slash-separated path never matches here. Unity's
            // GameObject.Find follows such a path down the hierarchy.
            foreach (GameObject g in Rt.objects.ToArray()) if (g.m_Name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { m_GameObject.SendMessageUpwards(methodName, value); }
        public void BroadcastMessage(string methodName, object value) { m_GameObject.BroadcastMessage(methodName, value); }

        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { if (m_Enabled != value) { m_Enabled = value; Rt.Sync(m_GameObject); } }
        }
    }

    // Declares no message methods: the engine finds Awake, Start, Update, ... by name on the subclass.
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, live;

        public Coroutine StartCoroutine(IEnumerator routine) { return Rt.StartCoroutine(this, routine); }

        public void Invoke(string methodName, float time) { Rt.invokes.Add(new Rt.Timer(this, methodName, Rt.now + time)); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        // World position ignores rotation and scale: parent position plus local position.
        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
            set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
        }

        public Transform parent { get { return m_Parent; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform FindChild(string name)
        {
            // Only direct children are compared, by whole name. Unity's FindChild also accepts a
            // slash-separated path to a deeper descendant.
            foreach (Transform t in children) if (t.name == name) return t;
            return null;
        }

        // Keeps the world position, as Unity's one-argument SetParent does.
        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.children.Add(this);
            if (worldPositionStays) position = world;
            Rt.Sync(gameObject);
        }

        // Enumerates a snapshot, so children may be destroyed while iterating.
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        // Anchored at the parent's centre: the anchored position is the local x, y.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(sizeDelta.x, sizeDelta.y); } }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal object wait;
        internal double until;
        internal int frame;
    }

    // Engine internals shared by the object model and the frame loop.
    internal static class Rt
    {
        internal class Timer
        {
            internal MonoBehaviour owner; internal string method; internal double due;
            internal Timer(MonoBehaviour owner, string method, double due) { this.owner = owner; this.method = method; this.due = due; }
        }

        internal const double Eps = 1e-5;
        internal static double now;
        internal static int frame;
        internal static float delta, timeScale = 1f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Timer> invokes = new List<Timer>();
        internal static List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void Report(Exception e)
        {
            Engine.Errors.Add(e);
            Debug.LogError(e);
        }

        // Pre-order: an object, then its children. activeOnly leaves out inactive objects and their children.
        internal static List<GameObject> Subtree(GameObject root, bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            Walk(root, activeOnly, list);
            return list;
        }

        static void Walk(GameObject g, bool activeOnly, List<GameObject> list)
        {
            if (activeOnly && !g.activeInHierarchy) return;
            list.Add(g);
            foreach (Transform t in g.transform.children.ToArray()) Walk(t.gameObject, activeOnly, list);
        }

        // Components on active objects.
        internal static List<Component> Live()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject g in objects.ToArray())
                if (g.activeInHierarchy) foreach (Component c in g.components) if (!c.destroyed) list.Add(c);
            return list;
        }

        internal static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (Component c in Live()) { MonoBehaviour b = c as MonoBehaviour; if (b != null && b.live) list.Add(b); }
            return list;
        }

        // Brings every behaviour under root up to date: Awake once its object is active, then OnEnable /
        // OnDisable as "active and enabled" changes. Coroutines stop when the object goes inactive.
        internal static void Sync(GameObject root)
        {
            foreach (GameObject g in Subtree(root, false))
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b == null || b.destroyed || b.dying) continue;
                    if (!b.awoken && g.activeInHierarchy) { b.awoken = true; Call(b, "Awake", null, false); }
                    if (!g.activeInHierarchy) StopCoroutines(b);
                    bool live = b.m_Enabled && g.activeInHierarchy && !b.destroyed;
                    if (live != b.live) { b.live = live; Call(b, live ? "OnEnable" : "OnDisable", null, false); }
                }
        }

        // Finds a method by name from the most-derived class up, private ones included.
        internal static MethodInfo Find(Type type, string name, bool hasValue)
        {
            Dictionary<string, MethodInfo> cache;
            if (!methods.TryGetValue(type, out cache)) methods[type] = cache = new Dictionary<string, MethodInfo>();
            string key = hasValue ? name + "/1" : name;
            MethodInfo found;
            if (cache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name == name && n <= 1 && !m.IsGenericMethodDefinition && (found == null || n == (hasValue ? 1 : 0))) found = m;
                }
            cache[key] = found;
            return found;
        }

        // Calls a message; a method without parameters also takes a call that carries a value.
        // Exceptions are reported (Engine.Errors) and logged, as Unity logs them.
        internal static bool Call(MonoBehaviour b, string name, object value, bool hasValue)
        {
            MethodInfo m = Find(b.GetType(), name, hasValue);
            if (m == null) return false;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { value }); }
            catch (Exception e) { Report(e is TargetInvocationException ? e.InnerException : e); }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.owner = owner;
            c.routine = routine;
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void Step(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) { c.done = true; return; }
            }
            catch (Exception e) { c.done = true; Report(e); return; }
            object y = c.routine.Current;
            IEnumerator nested = y as IEnumerator;
            if (nested != null) y = StartCoroutine(c.owner, nested);
            if (y is WaitForSeconds) c.until = now + ((WaitForSeconds)y).seconds;
            c.wait = y;
            c.frame = frame;
        }

        internal static bool Ready(Coroutine c)
        {
            Coroutine nested = c.wait as Coroutine;
            if (nested != null) return nested.done;
            if (c.wait is WaitForSeconds) return now + Eps >= c.until;
            // Anything else yielded, null and WaitForFixedUpdate alike, resumes on the next frame
            // of the loop. Unity resumes a WaitForFixedUpdate after the next physics step.
            return frame > c.frame;
        }

        static void StopCoroutines(MonoBehaviour b)
        {
            foreach (Coroutine c in coroutines) if (object.ReferenceEquals(c.owner, b)) c.done = true;
        }

        // The first step of a destroy: OnDisable if the behaviour was live.
        static void Disable(MonoBehaviour b)
        {
            if (b != null && b.live) { b.live = false; Call(b, "OnDisable", null, false); }
        }

        // The second step: OnDestroy if it woke, and its coroutines stop.
        static void Teardown(MonoBehaviour b)
        {
            if (b == null) return;
            if (b.awoken) Call(b, "OnDestroy", null, false);
            StopCoroutines(b);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null || obj.dying) return;
            obj.dying = true;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = obj as Component;
                Disable(obj as MonoBehaviour);
                Teardown(obj as MonoBehaviour);
                if (c != null) c.gameObject.components.Remove(c);
                obj.destroyed = true;
                return;
            }
            List<GameObject> all = Subtree(go, false);
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray()) Disable(c as MonoBehaviour);
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray()) Teardown(c as MonoBehaviour);
            Transform p = go.transform.m_Parent;
            if (p != null) p.children.Remove(go.transform);
            go.transform.m_Parent = null;
            foreach (GameObject g in all)
            {
                g.destroyed = true;
                objects.Remove(g);
                foreach (Component c in g.components) c.destroyed = true;
            }
        }

        // Instantiate: copies the objects and components, then copies the serialized fields (public or
        // [SerializeField], as Unity does) with references into the original remapped to the copy.
        // Other fields keep what the copy's constructor gave them. Awake/OnEnable run if the copy is active.
        internal static GameObject Copy(GameObject src)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = Clone(src, null, map);
            root.m_Name += "(Clone)";
            foreach (KeyValuePair<Object, Object> p in map)
            {
                if (p.Key is Behaviour) ((Behaviour)p.Value).m_Enabled = ((Behaviour)p.Key).m_Enabled;
                if (p.Key is Component) CopyFields(p.Key, p.Value, map);
            }
            foreach (Object o in map.Values) if (o is GameObject) ((GameObject)o).asset = false;
            Sync(root);
            return root;
        }

        static GameObject Clone(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject g = new GameObject(s.name);
            g.asset = true;
            g.m_Active = s.m_Active;
            map[s] = g;
            map[s.transform] = g.transform;
            if (parent != null) { g.transform.m_Parent = parent; parent.children.Add(g.transform); }
            for (int i = 1; i < s.components.Count; i++)
            {
                Component sc = s.components[i];
                if (sc.destroyed) continue;
                Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.m_GameObject = g;
                g.components.Add(c);
                map[sc] = c;
            }
            foreach (Transform t in s.transform.children) Clone(t.gameObject, g.transform, map);
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serialized(f.FieldType))
                        f.SetValue(dst, Map(f.GetValue(src), map));
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            // Delegate fields count as serialized here, so they are copied into the clone and
            // rebound by Map. Unity does not serialize plain delegate fields, so a clone there
            // keeps only what its own construction gives them.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)
                || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System")));
        }

        static object Map(object v, Dictionary<Object, Object> map)
        {
            // A null array, list or [Serializable] class field stays null in the copy. Unity's
            // serializer gives the clone an empty array or list, or a new instance of the class.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            Object o = v as Object;
            Object r;
            if (o != null) return map.TryGetValue(o, out r) ? r : o;
            Delegate d = v as Delegate;
            if (d != null)
            {
                // A listener on an object inside the original is rebound to its copy (like a persistent call).
                Delegate n = null;
                foreach (Delegate x in d.GetInvocationList())
                {
                    Object target = x.Target as Object;
                    n = Delegate.Combine(n, target != null && map.TryGetValue(target, out r) ? Delegate.CreateDelegate(x.GetType(), r, x.Method) : x);
                }
                return n;
            }
            Array a = v as Array;
            if (a != null)
            {
                Array n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) n.SetValue(Map(a.GetValue(i), map), i);
                return n;
            }
            IList l = v as IList;
            if (l != null)
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) n.Add(Map(e, map));
                return n;
            }
            if (v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
            object copy = Activator.CreateInstance(v.GetType(), true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
