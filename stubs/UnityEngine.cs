// Stand-in for the UnityEngine core module (Unity is not to be had here). Objects, components and
// transforms; the frame loop (Engine) that runs the lifecycle calls, coroutines and Invoke on a fixed
// 1/30 s step; Destroy at the end of the frame; Instantiate as a copy of the object tree; Time,
// Input, Screen, Application, Debug and PlayerPrefs (kept in a file under persistentDataPath).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    /// <summary>
    /// The required type is ignored, so adding a component here adds nothing else. Unity also adds
    /// each required component that the object lacks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal bool m_destroyQueued;
        [NonSerialized] string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.m_destroyQueued) return;
            if (obj is Transform) { Debug.LogError("Destroying a Transform is not allowed"); return; }
            if (obj is GameObject || obj is Component)
            {
                if (t <= 0f) obj.m_destroyQueued = true;
                Engine.s_destroyQueue.Add((obj, Time.time + t));
            }
            else obj.m_destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // On a child, this marks the child's root object to be kept. Unity warns that
            // DontDestroyOnLoad works only for root objects and keeps nothing in that case.
            if (go) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, (position, rotation));

        /// <summary>Active objects only, as in Unity.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
            => Engine.AllObjects(false).SelectMany(g => g.m_components).Where(c => !c.m_destroyed).OfType<T>().ToArray();
        /// <summary>
        /// FindObjectsOfType searches components only, so asking for GameObject finds nothing here,
        /// and the same holds for this method. Unity returns the active GameObjects themselves.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_activeSelf = true;
        [NonSerialized] internal bool m_isAsset;
        [NonSerialized] internal bool m_dontDestroy;
        [NonSerialized] internal Transform m_transform;


        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool root)
        {
            this.name = name;
            m_transform = new RectTransform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (root) Engine.s_roots.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf) return false;
                var p = m_transform.m_parent;
                return p == null ? !m_isAsset : p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.OnActiveChanged(this, after);
        }

        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return m_transform;
            var c = (Component)Activator.CreateInstance(t, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.InitSerializedFields(c);
            Engine.OnComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type t) => m_components.FirstOrDefault(c => !c.m_destroyed && t.IsInstanceOfType(c));
        public T GetComponent<T>() { foreach (var c in m_components) if (!c.m_destroyed && c is T t) return t; return default; }
        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Engine.Walk(this, g => { if (includeInactive || g.activeInHierarchy) list.AddRange(g.GetComponents<T>()); });
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            // Inactive objects on the way up are searched too. Unity's GetComponentInParent by
            // default skips components on inactive objects.
            for (var t = m_transform; t != null; t = t.m_parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        /// <summary>
        /// Receivers are called here whether or not the object is active; Unity sends no messages
        /// to inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in m_components.OfType<MonoBehaviour>().ToArray())
                found |= Engine.Call(c, methodName, value, true);
            if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Active objects only; a path with '/' is looked up from a root object.</summary>
        public static GameObject Find(string name)
        {
            foreach (var g in Engine.AllObjects(false))
                if (name.Contains('/') ? Engine.PathOf(g) == name.TrimStart('/') || Engine.PathOf(g).EndsWith("/" + name) : g.name == name) return g;
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.m_transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; } }
        public Component GetComponent(Type t) => m_gameObject.GetComponent(t);
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null) => m_gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && gameObject.activeInHierarchy && !m_destroyed)
                {
                    if (value) { Engine.Call(mb, "OnEnable"); Engine.QueueStart(mb); }
                    else Engine.Call(mb, "OnDisable");
                }
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_gameObject != null && m_gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken, m_started, m_startQueued, m_building;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 0);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var args = m.GetParameters().Length == 1 ? new[] { value } : null;
            var c = StartCoroutine((IEnumerator)m.Invoke(this, args));
            if (c != null) c.m_methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.m_done = true; }
        public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.s_coroutines) if (c.m_owner == this && c.m_routine == routine) c.m_done = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Engine.s_coroutines) if (c.m_owner == this && c.m_methodName == methodName) c.m_done = true; }
        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        /// <summary>
        /// A method name the class lacks is skipped silently when its time comes, because Call then
        /// just returns false. Unity logs that the invoked method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time) => Engine.s_invokes.Add(new Engine.InvokeEntry { owner = this, method = methodName, time = Time.time + time, repeat = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.s_invokes.Add(new Engine.InvokeEntry { owner = this, method = methodName, time = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => Engine.s_invokes.RemoveAll(e => e.owner == this);
        public void CancelInvoke(string methodName) => Engine.s_invokes.RemoveAll(e => e.owner == this && e.method == methodName);
    }

    public class YieldInstruction { }
    public class CustomYieldInstruction : YieldInstruction { public virtual bool keepWaiting => false; }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal float m_seconds; public WaitForSecondsRealtime(float time) { m_seconds = time; } }
    public sealed class WaitUntil : CustomYieldInstruction { readonly Func<bool> m_p; public WaitUntil(Func<bool> predicate) { m_p = predicate; } public override bool keepWaiting => !m_p(); }
    public sealed class WaitWhile : CustomYieldInstruction { readonly Func<bool> m_p; public WaitWhile(Func<bool> predicate) { m_p = predicate; } public override bool keepWaiting => m_p(); }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal object m_wait;
        internal int m_yieldFrame;
        internal float m_resume;
        internal bool m_done;
        /// <summary>The coroutine that waits for this one; it goes on in the frame this one ends.</summary>
        internal Coroutine m_waiter;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float m_progress;
        internal bool m_done;
        internal string m_scene;
        public bool allowSceneActivation { get; set; } = true;
        public float progress => m_progress;
        public bool isDone => Done;
        internal virtual bool Done => m_done;
    }

    /// <summary>
    /// The stand-in player loop (not part of Unity's API): registered scenes, the frame step and the
    /// bookkeeping behind the lifecycle calls.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
        static string s_pendingScene;
        static List<Component> s_building;

        /// <summary>Runs once a frame after Update: the tween engine and similar plug-ins hook in here.</summary>
        public static event Action OnUpdate;
        /// <summary>Every Debug message, in order (the player echoes them).</summary>
        public static readonly List<string> Log = new List<string>();
        public static Action<string> LogSink;

        public static string currentScene { get; private set; } = "";
        /// <summary>The checkout folder that holds Resources/ (and stubs/ and player/).</summary>
        public static string ProjectFolder => Path.GetDirectoryName(Resources.RootFolder);
        /// <summary>Counts resets, so plug-ins know when to hook into OnUpdate again.</summary>
        public static int Generation { get; private set; }
        static readonly List<(float time, Action action)> s_timers = new List<(float, Action)>();

        /// <summary>Runs an action after some seconds of real time, as an outside service answering would.</summary>
        public static void After(float seconds, Action action) => s_timers.Add((Time.unscaledTime + seconds, action));
        public static string ResourcesRoot;

        internal class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float repeat; }

        public static void RegisterScene(string name, Action build) => s_scenes[name] = build;

        /// <summary>Forgets every object and every hook, as a fresh start of the player would.</summary>
        public static void Reset()
        {
            s_roots.Clear(); s_startQueue.Clear(); s_behaviours.Clear(); s_coroutines.Clear();
            s_invokes.Clear(); s_destroyQueue.Clear(); s_scenes.Clear(); s_loads.Clear();
            s_pendingScene = null; s_building = null; OnUpdate = null; Log.Clear();
            currentScene = ""; Generation++; s_timers.Clear();
            Time.Reset(); Input.Clear(); PlayerPrefs.Unload(); Application.Reset(); Resources.Clear();
        }

        /// <summary>Builds a registered scene at once (the first scene of the build).</summary>
        public static void LoadSceneNow(string name)
        {
            string key = SceneKey(name);
            if (key == null) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            foreach (var g in s_roots.ToArray()) if (!g.m_dontDestroy) DestroyNow(g);
            currentScene = name;
            Build(s_scenes[key]);
        }

        /// <summary>The registered scene for a name: the same name, else the registered name it begins with.</summary>
        static string SceneKey(string name)
        {
            if (s_scenes.ContainsKey(name)) return name;
            return s_scenes.Keys.Where(k => name.StartsWith(k)).OrderByDescending(k => k.Length).FirstOrDefault();
        }

        internal static void RequestScene(string name) => s_pendingScene = name;
        internal static AsyncOperation RequestSceneAsync(string name)
        {
            var op = new AsyncOperation { m_scene = name };
            s_loads.Add(op);
            return op;
        }

        /// <summary>
        /// Creates objects inside a build (a scene or a prefab): Awake waits until the whole tree
        /// exists and its unset references have their placeholders.
        /// </summary>
        public static List<Component> Build(Action build, bool placeholders = true)
        {
            var outer = s_building;
            var created = new List<Component>();
            s_building = created;
            try
            {
                build();
                if (placeholders) Placeholders.Fill(created);
            }
            finally { s_building = outer; }
            // What Awake creates is awake at once, as in Unity, even inside an enclosing build.
            s_building = null;
            try { foreach (var c in created) Wake(c); }
            finally { s_building = outer; }
            return created;
        }

        internal static void OnComponentAdded(Component c)
        {
            if (s_building != null)
            {
                s_building.Add(c);
                if (c is MonoBehaviour b) b.m_building = true;
                return;
            }
            Wake(c);
        }

        static void Wake(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.m_building = false;
                if (c.m_destroyed || c.transform.root.gameObject.m_isAsset) return;
                if (!s_behaviours.Contains(mb)) s_behaviours.Add(mb);
                if (!mb.m_awoken && c.gameObject.activeInHierarchy) Awaken(mb);
            }
        }

        static void Awaken(MonoBehaviour mb)
        {
            mb.m_awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed)
            {
                Call(mb, "OnEnable");
                QueueStart(mb);
            }
        }

        internal static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_started || mb.m_startQueued) return;
            mb.m_startQueued = true;
            s_startQueue.Add(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            var list = new List<MonoBehaviour>();
            Walk(go, g => { if (g.m_activeSelf || g == go) list.AddRange(g.m_components.OfType<MonoBehaviour>()); }, true);
            if (active)
            {
                foreach (var mb in list)
                {
                    if (mb.m_destroyed || mb.m_building || !mb.gameObject.activeInHierarchy) continue;
                    if (!mb.m_awoken) { if (!s_behaviours.Contains(mb)) s_behaviours.Add(mb); Awaken(mb); }
                    else if (mb.enabled) { Call(mb, "OnEnable"); QueueStart(mb); }
                }
            }
            else
            {
                foreach (var mb in list)
                {
                    if (mb.m_destroyed || !mb.m_awoken) continue;
                    StopCoroutines(mb);
                    if (mb.enabled) Call(mb, "OnDisable");
                }
            }
        }

        /// <summary>Depth-first over an object and its children (only active ones unless asked).</summary>
        internal static void Walk(GameObject go, Action<GameObject> visit, bool activeOnly = false)
        {
            visit(go);
            foreach (var t in go.m_transform.m_children.ToArray())
                if (!activeOnly || t.gameObject.m_activeSelf) Walk(t.gameObject, visit, activeOnly);
        }

        /// <summary>Every object of every loaded scene, depth first; active ones unless asked.</summary>
        public static List<GameObject> AllObjects(bool includeInactive)
        {
            var list = new List<GameObject>();
            foreach (var r in s_roots.ToArray())
                Walk(r, g => { if (!g.m_destroyed && (includeInactive || g.activeInHierarchy)) list.Add(g); });
            return list;
        }

        /// <summary>The objects of the current scene (not those kept across loads).</summary>
        public static List<GameObject> SceneObjects(bool includeInactive)
            => AllObjects(includeInactive).Where(g => !g.transform.root.gameObject.m_dontDestroy).ToList();

        public static string PathOf(GameObject go)
        {
            var parts = new List<string>();
            for (var t = go.transform; t != null; t = t.m_parent) parts.Insert(0, t.gameObject.name);
            return string.Join("/", parts);
        }

        // ---------------------------------------------------------------- calls by name

        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>A method of the class or any base class, private ones included, as Unity finds its messages.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            s_methods[key] = m;
            return m;
        }

        internal static bool Call(MonoBehaviour mb, string method) => Call(mb, method, null, false);

        internal static bool Call(MonoBehaviour mb, string method, object arg, bool withArg)
        {
            var m = withArg && arg != null ? FindMethod(mb.GetType(), method, 1) ?? FindMethod(mb.GetType(), method, 0)
                                           : FindMethod(mb.GetType(), method, 0) ?? (withArg ? FindMethod(mb.GetType(), method, 1) : null);
            if (m == null) return false;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator e && !mb.m_destroyed && mb.gameObject.activeInHierarchy) StartCoroutine(mb, e);
            }
            catch (Exception e) { Report(e, mb.GetType().Name + "." + method); }
            return true;
        }

        public static void Report(Exception e, string where)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Debug.LogError(e.GetType().Name + ": " + e.Message + " (in " + where + ")\n" + e.StackTrace);
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb) { foreach (var c in s_coroutines) if (c.m_owner == mb) c.m_done = true; }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.m_routine.MoveNext(); }
            catch (Exception e) { Report(e, c.m_owner.GetType().Name + " coroutine"); more = false; }
            if (!more || c.m_done)
            {
                c.m_done = true;
                Coroutine waiter = c.m_waiter;
                if (waiter != null && !waiter.m_done && !Stopped(waiter) && Ready(waiter)) Advance(waiter);
                return;
            }
            object y = c.m_routine.Current;
            if (y is IEnumerator nested) y = StartCoroutine(c.m_owner, nested);
            if (y is Coroutine child)
            {
                // A coroutine that ended without yielding is waited for in no time, as in Unity.
                if (child.m_done) { Advance(c); return; }
                child.m_waiter = c;
            }
            c.m_wait = y;
            c.m_yieldFrame = Time.frameCount;
            if (y is WaitForSeconds w) c.m_resume = Time.time + w.m_seconds;
            else if (y is WaitForSecondsRealtime r) c.m_resume = Time.realtimeSinceStartup + r.m_seconds;
        }

        /// <summary>Its owner is gone or inactive, so it runs no more.</summary>
        static bool Stopped(Coroutine c) => c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy;

        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.m_yieldFrame) return false;
            switch (c.m_wait)
            {
                case WaitForSeconds _: return Time.time >= c.m_resume - 1e-4f;
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= c.m_resume - 1e-4f;
                case Coroutine child: return child.m_done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // ---------------------------------------------------------------- the frame

        /// <summary>One frame: Start, Update, plug-in updates, coroutines and Invoke, LateUpdate, then
        /// the end of the frame (destroys and scene loads).</summary>
        public static void Step()
        {
            Time.Advance();
            foreach (var mb in s_startQueue.ToArray())
            {
                if (mb.m_destroyed) { s_startQueue.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                s_startQueue.Remove(mb);
                mb.m_startQueued = false;
                if (mb.m_started) continue;
                mb.m_started = true;
                Call(mb, "Start");
            }
            foreach (var mb in s_behaviours.ToArray()) if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled) Call(mb, "Update");
            try { OnUpdate?.Invoke(); } catch (Exception e) { Report(e, "plug-in update"); }
            foreach (var t in s_timers.ToArray())
            {
                if (t.time > Time.unscaledTime + 1e-4f) continue;
                s_timers.Remove(t);
                try { t.action(); } catch (Exception e) { Report(e, "service answer"); }
            }
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_done) continue;
                if (Stopped(c)) { c.m_done = true; continue; }
                if (Ready(c)) Advance(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
            foreach (var e in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(e)) continue;
                if (e.owner.m_destroyed) { s_invokes.Remove(e); continue; }
                if (Time.time < e.time - 1e-4f) continue;
                if (e.repeat < 0) s_invokes.Remove(e); else e.time += Math.Max(e.repeat, FrameTime);
                Call(e.owner, e.method);
            }
            foreach (var mb in s_behaviours.ToArray()) if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            EndOfFrame();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !Application.s_quit; i++) Step();
        }

        static void EndOfFrame()
        {
            foreach (var d in s_destroyQueue.ToArray())
            {
                if (d.time > Time.time + 1e-4f) continue;
                s_destroyQueue.Remove(d);
                if (!Object.IsNull(d.obj)) DestroyNow(d.obj);
            }
            foreach (var op in s_loads.ToArray())
            {
                if (op.m_progress < 0.9f) { op.m_progress = Math.Min(0.9f, op.m_progress + 0.3f); continue; }
                if (!op.allowSceneActivation) continue;
                s_loads.Remove(op);
                LoadSceneNow(op.m_scene);
                op.m_progress = 1f; op.m_done = true;
            }
            if (s_pendingScene != null) { string s = s_pendingScene; s_pendingScene = null; LoadSceneNow(s); }
            Input.EndFrame();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) OnActiveChanged(go, false);
                var all = new List<GameObject>();
                Walk(go, all.Add);
                foreach (var g in all)
                    foreach (var mb in g.m_components.OfType<MonoBehaviour>()) if (mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                foreach (var g in all)
                {
                    foreach (var c in g.m_components) Forget(c);
                    g.m_destroyed = true;
                }
                go.m_transform.m_parent?.m_children.Remove(go.m_transform);
                s_roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.m_awoken)
                {
                    if (mb.isActiveAndEnabled) { StopCoroutines(mb); Call(mb, "OnDisable"); }
                    Call(mb, "OnDestroy");
                }
                c.gameObject?.m_components.Remove(c);
                Forget(c);
            }
            else obj.m_destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Remove(mb); s_startQueue.Remove(mb);
                StopCoroutines(mb);
                s_invokes.RemoveAll(e => e.owner == mb);
            }
        }

        // ---------------------------------------------------------------- serialized fields

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
               && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f)) yield return f;
        }

        internal static bool IsSerializableClass(Type t)
            => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !typeof(Delegate).IsAssignableFrom(t)
               && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
               && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>As Unity's serializer does for a new component: strings, lists, arrays and
        /// [Serializable] class fields start as empty values instead of null.</summary>
        internal static void InitSerializedFields(object o, int depth = 0)
        {
            // Nested [Serializable] classes stop after 7 levels here, and copying on Instantiate
            // stops at the same depth; Unity's serializer goes on to 10 levels.
            if (depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray && t.GetArrayRank() == 1) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t)) v = Activator.CreateInstance(t);
                else if (IsSerializableClass(t)) { v = Activator.CreateInstance(t, true); InitSerializedFields(v, depth + 1); }
                if (v != null) f.SetValue(o, v);
            }
        }

        // ---------------------------------------------------------------- Instantiate

        internal static Object Clone(Object original, (Vector3 pos, Quaternion rot)? at)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                // Serialized fields are copied by reference, so a list or array field of the copy
                // is the same object as the original's. Unity's Instantiate of such an object
                // copies these values through serialization, so the copy gets its own.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                foreach (var f in SerializedFields(original.GetType())) f.SetValue(copy, f.GetValue(original));
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = null;
            Build(() =>
            {
                root = CloneInto(srcRoot, null, map);
                root.name = srcRoot.name + "(Clone)";
                if (at.HasValue) { root.m_transform.position = at.Value.pos; root.m_transform.rotation = at.Value.rot; }
            }, false);
            return original is GameObject ? root : map[original];
        }

        /// <summary>A copy of the tree under parent, inside the build in progress.</summary>
        internal static GameObject CloneInto(GameObject src, Transform parent, Dictionary<Object, Object> map = null)
        {
            map ??= new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            var root = CloneTree(src, parent, map, pairs);
            foreach (var (s, d) in pairs) CopyFields(s, d, map);
            return root;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, parent == null);
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go; map[src.m_transform] = go.m_transform;
            go.m_transform.CopyLocal(src.m_transform);
            if (parent != null) { go.m_transform.m_parent = parent; parent.m_children.Add(go.m_transform); }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go;
                go.m_components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
                OnComponentAdded(n);
            }
            foreach (var t in src.m_transform.m_children) CloneTree(t.gameObject, go.m_transform, map, pairs);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return na;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (IsList(t))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (depth < 7 && IsSerializableClass(t))
            {
                var n = Activator.CreateInstance(t, true);
                foreach (var f in SerializedFields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            // Any other reference, such as a public Dictionary field, is shared with the original
            // here. Unity does not serialize such a type, so its copy keeps only what the new
            // component's own initializers set.
            return v;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal virtual void CopyLocal(Transform src)
        {
            m_localPosition = src.m_localPosition; m_localRotation = src.m_localRotation; m_localScale = src.m_localScale;
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this); else Engine.s_roots.Remove(gameObject);
            m_parent = p;
            if (p != null) p.m_children.Add(this); else if (!gameObject.m_isAsset) Engine.s_roots.Add(gameObject);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive) Engine.OnActiveChanged(gameObject, nowActive);
        }
        static float Div(float a, float b) => Math.Abs(b) < 1e-8f ? a : a / b;

        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        /// <summary>Direct children by name, a path with '/' going deeper; inactive ones included.</summary>
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part == "") continue;
                if (part == "..") { cur = cur.m_parent; if (cur == null) return null; continue; }
                cur = cur.m_children.FirstOrDefault(c => !c.m_destroyed && c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale
        {
            get { var s = m_localScale; return m_parent == null ? s : Vector3.Scale(m_parent.lossyScale, s); }
        }
        /// <summary>
        /// Unity sets the rotation that turns (1, 0, 0) onto the value. Here the forward becomes
        /// value × up instead: a value of (0.6, 0.8, 0) gives a forward of (0, 0, 0.6), which is
        /// the identity rotation, so right stays (1, 0, 0). A value along up gives a zero forward.
        /// </summary>
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.LookRotation(Vector3.Cross(value, Vector3.up)); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        /// <summary>Undoes each level in turn; an axis scaled to 0 (a 2D scale's z) gives 0, as in Unity.</summary>
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Unscale(p.x, m_localScale.x), Unscale(p.y, m_localScale.y), Unscale(p.z, m_localScale.z));
        }
        static float Unscale(float v, float s) => s == 0 ? 0 : v / s;
        public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d); }
        public void Rotate(Vector3 euler) => m_localRotation = m_localRotation * Quaternion.Euler(euler);
    }

    /// <summary>Every object of the stand-in carries a RectTransform, as uGUI objects do.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            if (src is RectTransform r) { sizeDelta = r.sizeDelta; anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; }
        }
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This moves only when Step runs, by 1/30 s each frame, so wall-clock time has no effect
        /// on it; Unity's value is the real time since startup.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = Engine.FrameTime;
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
            unscaledTime += Engine.FrameTime;
        }
        internal static void Reset() { deltaTime = unscaledDeltaTime = time = unscaledTime = 0; timeScale = 1; frameCount = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Escape = 27, Space = 32, Mouse0 = 323 }

    /// <summary>Touches and keys come from the player's typed commands; a tap lasts one frame.</summary>
    public static class Input
    {
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => s_touches.Count;
        public static Touch GetTouch(int i) => s_touches[i];
        public static bool GetKeyDown(KeyCode k) => s_keys.Contains(k);
        /// <summary>As on a phone, the first finger down holds the left mouse button.</summary>
        public static bool GetMouseButton(int button) => button == 0 && s_touches.Count > 0;

        /// <summary>Touches the screen at (x, y) for the next frame.</summary>
        public static void Tap(float x, float y)
        {
            s_touches.Clear();
            // A tap here is a single frame in phase Began with fingerId 0, and no Moved or Ended
            // frame follows it. A Unity touch ends with a frame in the Ended phase.
            s_touches.Add(new Touch { position = new Vector2(x, y), phase = TouchPhase.Began });
            mousePosition = new Vector3(x, y);
        }
        /// <summary>Holds one finger at (x, y) for the next frame, moved by (dx, dy) since the frame
        /// before; a drag is one call a frame.</summary>
        public static void Drag(float x, float y, float dx, float dy)
        {
            s_touches.Clear();
            s_touches.Add(new Touch { position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy), phase = TouchPhase.Moved });
        }
        public static void PressKey(KeyCode k) => s_keys.Add(k);
        internal static void EndFrame() { s_touches.Clear(); s_keys.Clear(); }
        internal static void Clear() { EndFrame(); mousePosition = Vector3.zero; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout { get; set; }
        /// <summary>
        /// The fullscreen flag is ignored here; Unity also switches the window to or from full
        /// screen.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8,
        Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
        Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
        Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        internal static bool s_quit;
        static string s_persistent = "save";
        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// The frame rate is stored only: every Step here advances time by 1/30 s, whatever this is
        /// set to.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        public static bool isQuitting => s_quit;
        /// <summary>
        /// Always English here; Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// This is a folder under the current directory, created on each read. Unity's path is
        /// read-only and chosen per platform. Setting it here drops the loaded prefs, so the next
        /// PlayerPrefs access reads the file in the new folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_persistent); return Path.GetFullPath(s_persistent); }
            set { s_persistent = Path.GetFullPath(value); PlayerPrefs.Unload(); }
        }
        public static string dataPath => Engine.ResourcesRoot != null ? Path.GetDirectoryName(Engine.ResourcesRoot) : ".";
        /// <summary>Records the address; nothing is opened.</summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
        /// <summary>
        /// Unity sends OnApplicationQuit to the behaviours; no such message is sent here. Run stops
        /// before its next Step, but a Step called directly still runs.
        /// </summary>
        public static void Quit() { s_quit = true; PlayerPrefs.Save(); Debug.Log("Application.Quit"); }
        internal static void Reset() { s_quit = false; OpenedUrls.Clear(); AndroidPlugins.Reset(); }
    }

    public static class Debug
    {
        static void Write(string kind, object message)
        {
            string s = kind + (message?.ToString() ?? "Null");
            Engine.Log.Add(s);
            Engine.LogSink?.Invoke(s);
        }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("warning: ", message);
        public static void LogError(object message) => Write("error: ", message);
    }

    /// <summary>Kept in a plain file under persistentDataPath, written on Save and on quit.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (s_prefs != null) return s_prefs;
                s_prefs = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (var line in File.ReadAllLines(FilePath))
                    {
                        var p = line.Split('\t');
                        if (p.Length < 3) continue;
                        string key = Uri.UnescapeDataString(p[0]), val = Uri.UnescapeDataString(p[2]);
                        s_prefs[key] = p[1] == "i" ? int.Parse(val, CultureInfo.InvariantCulture)
                                     : p[1] == "f" ? float.Parse(val, CultureInfo.InvariantCulture) : (object)val;
                    }
                return s_prefs;
            }
        }
        internal static void Unload() => s_prefs = null;

        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteAll() => Prefs.Clear();
        public static void Save()
        {
            if (s_prefs == null) return;
            File.WriteAllLines(FilePath, s_prefs.Select(kv => Uri.EscapeDataString(kv.Key) + "\t"
                + (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t"
                + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }

    // ---------------------------------------------------------------- assets

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text; }
        public string text => m_text;
    }
    public class Texture : Object
    {
        /// <summary>
        /// Width and height are fixed at 100 here, whatever the image; Unity reports the texture's
        /// pixel size.
        /// </summary>
        public virtual int width => 100;
        public virtual int height => 100;
    }
    public class Sprite : Object
    {
        /// <summary>
        /// Always a 100 × 100 rect at the origin; Unity gives the sprite's area within its texture.
        /// </summary>
        public Rect rect => new Rect(0, 0, 100, 100);
    }
    public class AudioClip : Object
    {
        /// <summary>Sounds are not shipped: every clip has a nominal length of one second.</summary>
        public float length => 1f;
    }

    // ---------------------------------------------------------------- components without behaviour of their own

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// This is the first enabled Camera on an active object, depth first from the roots. Unity
        /// picks an enabled camera tagged MainCamera, and gives null when none has that tag.
        /// </summary>
        public static Camera main => Engine.AllObjects(false).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
        /// <summary>Screen pixels to world units for the orthographic camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float unit = 2f * orthographicSize / Screen.height;
            Vector3 c = transform.position;
            // With a 1280 × 720 screen and size 5, one pixel is 10 / 720 ≈ 0.0139 units, so a
            // point 72 pixels right of centre lands 1 unit right of the camera. Camera rotation
            // and perspective are ignored, and z is p.z as given. Unity's orthographic camera puts
            // the point p.z units in front of itself, so for an unrotated camera its z comes out
            // as the camera's z plus p.z.
            return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, p.z);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [NonSerialized] float m_until = -1f, m_oneShotUntil = -1f;
        /// <summary>True while its clip plays, or a one-shot clip.</summary>
        public bool isPlaying => clip != null && (loop ? m_until >= 0 : Time.time < m_until) || Time.time < m_oneShotUntil;
        public void Play() { m_until = Time.time + (clip != null ? clip.length : 0f); }
        public void Stop() { m_until = m_oneShotUntil = -1f; }
        public void PlayOneShot(AudioClip c) { if (c != null) m_oneShotUntil = Math.Max(m_oneShotUntil, Time.time + c.length); }
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
        /// <summary>
        /// Does nothing here. Unity creates a temporary object whose AudioSource plays the clip at
        /// that point and then removes itself.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public Vector3[] m_positions = new Vector3[2];
        public int positionCount { get => m_positions.Length; set => Array.Resize(ref m_positions, value); }
        /// <summary>
        /// An index past the end grows the array here, which raises positionCount. Unity logs an
        /// out-of-bounds error and leaves the positions as they were.
        /// </summary>
        public void SetPosition(int index, Vector3 p) { if (index >= m_positions.Length) positionCount = index + 1; m_positions[index] = p; }
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool m_playing = true;
        public bool isPlaying => m_playing && gameObject.activeInHierarchy;
        public void Play() { m_playing = true; }
        public void Stop() { m_playing = false; }
        public void Clear() { }
    }

    /// <summary>The legacy Animation component: plays nothing.</summary>
    public class Animation : Behaviour
    {
        public bool Play() => true;
    }

    public class Collider : Component { public bool enabled = true; }
    public class Collider2D : Component { public bool enabled = true; }

    /// <summary>Moves its object by its velocity every frame (no forces or collisions).</summary>
    public class Rigidbody2D : Component
    {
        [NonSerialized] Vector2 m_velocity;
        [NonSerialized] float m_angular;
        [NonSerialized] bool m_hooked;
        public Vector2 velocity { get => m_velocity; set { m_velocity = value; Hook(); } }
        public float angularVelocity { get => m_angular; set { m_angular = value; Hook(); } }
        void Hook()
        {
            if (m_hooked) return;
            m_hooked = true;
            Engine.OnUpdate += Move;
        }
        void Move()
        {
            if (m_destroyed) { Engine.OnUpdate -= Move; return; }
            if (!gameObject.activeInHierarchy) return;
            transform.position += (Vector3)(m_velocity * Time.deltaTime);
            if (m_angular != 0) transform.Rotate(new Vector3(0, 0, m_angular * Time.deltaTime));
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Collider collider { get; set; }
        public float distance { get; set; }
    }
    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Collider2D collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }
    /// <summary>There are no colliders in the stand-in world, so rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) { hit = default; return false; }
    }
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => default;
    }
}
