// Stand-in for the Unity player's run time (not a Unity API): the frame loop, lifecycle messages,
// coroutines, Destroy, Instantiate, scene loading and the blank placeholders for missing scene content.
// The start and the tests drive it through Frame/Run and register the scenes with RegisterScene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the imitated player: Frame advances time, loads a scene that LoadLevelAsync left
    /// pending, calls Start once on live behaviours not yet started, then Update, coroutines,
    /// LateUpdate, end-of-frame coroutines and the destroys that are due. Messages are found by
    /// reflection and cached per type, name and parameter count. Sync brings Awake, OnEnable and
    /// OnDisable up to date through AddComponent, ActiveChanged, ParentChanged and RefreshEnabled.
    /// Clone copies an object tree and points references inside it at the copies.
    /// </summary>
    public static class Host
    {
        static readonly List<GameObject> _all = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static readonly Assembly _engine = typeof(Host).Assembly;
        static string _pendingScene;
        static AsyncOperation _pendingLoad;
        static int _frame;

        /// <summary>Game time that one frame advances.</summary>
        public const float Step = 0.02f;

        /// <summary>Registers the builder of a scene's root objects, as the scene file would hold them.</summary>
        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

        /// <summary>Loads a registered scene at once, as the first scene of the player is loaded.</summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in SceneObjects().Where(g => g.transform.parent == null && !g._keepOnLoad).ToList())
                DestroyNow(go);
            Application.loadedLevelName = name;
            if (_scenes.TryGetValue(name, out Action build)) build();
            else Debug.LogError("Scene '" + name + "' is not registered");
        }

        /// <summary>Destroys every object, kept and asset ones too, as a new run of the player starts.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _all.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            _toDestroy.Clear();
            _coroutines.Clear();
            _pendingScene = null;
            Application.loadedLevelName = "";
            Time.time = 0f;
        }

        /// <summary>A root object kept out of the scene, as a prefab or an asset bundle's object is.</summary>
        public static GameObject NewAsset(string name)
        {
            GameObject go = new GameObject(name);
            go._asset = true;
            return go;
        }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.Max(1, Mathf.RoundToInt(seconds / Step)); i < n; i++) Frame();
        }

        public static void Frame()
        {
            _frame++;
            // Each frame advances time by exactly Step, whatever real time passes, where Unity's
            // deltaTime follows the real frame length.
            Time.deltaTime = Step;
            Time.time += Step;
            Input.NextFrame();
            // A LoadLevelAsync scene loads whole at the start of the next frame and its progress
            // jumps straight to 1, unlike Unity's background load.
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                LoadScene(scene);
                _pendingLoad.isDone = true;
                _pendingLoad.progress = 1f;
            }
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
                if (!b._started && IsLive(b))
                {
                    b._started = true;
                    if (Call(b, "Start") is IEnumerator e) StartCoroutine(b, e);
                }
            // No FixedUpdate or OnGUI message is ever sent, unlike Unity's player loop.
            foreach (MonoBehaviour b in live) if (IsLive(b)) Call(b, "Update");
            StepCoroutines(false);
            foreach (MonoBehaviour b in LiveBehaviours()) if (b._started) Call(b, "LateUpdate");
            StepCoroutines(true);
            List<KeyValuePair<Object, float>> due = _toDestroy.Where(p => p.Value <= Time.time).ToList();
            foreach (KeyValuePair<Object, float> p in due)
            {
                _toDestroy.Remove(p);
                DestroyNow(p.Key);
            }
        }

        static bool IsLive(MonoBehaviour b)
        {
            return !b._destroyed && b.enabled && b._gameObject.activeInHierarchy && !IsAsset(b._gameObject);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in _all.ToList())
                if (!go._destroyed && go.activeInHierarchy && !IsAsset(go))
                    foreach (Component c in go._components)
                        if (c is MonoBehaviour b && b.enabled && !b._destroyed) list.Add(b);
            return list;
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return _all.Where(g => !g._destroyed && !IsAsset(g)).ToList();
        }

        /// <summary>The scene's root objects, inactive ones too, in the order they were made.</summary>
        public static IEnumerable<GameObject> Roots()
        {
            return SceneObjects().Where(g => g.transform.parent == null);
        }

        internal static bool IsAsset(GameObject go) { return go.transform.root.gameObject._asset; }

        internal static void Register(GameObject go) { _all.Add(go); }

        // Messages ------------------------------------------------------------

        internal static MethodInfo FindMethod(Type t, string name, int args)
        {
            string key = t.FullName + ":" + name + ":" + args;
            if (_methods.TryGetValue(key, out MethodInfo m)) return m;
            for (Type tt = t; tt != null && m == null; tt = tt.BaseType)
                m = tt.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethod);
            _methods[key] = m;
            return m;
        }

        /// <summary>Calls a message by name; an exception is logged and the frame goes on.</summary>
        internal static object Call(Component c, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = FindMethod(c.GetType(), name, withArg ? 1 : 0);
            if (m == null && withArg && arg == null) m = FindMethod(c.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool found = false;
            foreach (Component c in go._components.ToList())
                if (c is MonoBehaviour && (FindMethod(c.GetType(), name, 1) != null || FindMethod(c.GetType(), name, 0) != null))
                {
                    found = true;
                    object r = FindMethod(c.GetType(), name, 1) != null ? Call(c, name, value, true) : Call(c, name);
                    if (r is IEnumerator e) StartCoroutine((MonoBehaviour)c, e);
                }
            return found;
        }

        // Components and the lifecycle ----------------------------------------

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go._components.All(x => !r.m_Type0.IsInstanceOfType(x))) AddComponent(go, r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go._components.Add(c);
            Sync(go, false);
            return c;
        }

        /// <summary>Brings Awake, OnEnable and OnDisable up to date for an object and its children.</summary>
        internal static void Sync(GameObject go, bool children)
        {
            if (go._destroyed) return;
            if (children && go.activeInHierarchy) FillTree(go.transform);
            bool active = go.activeInHierarchy && !IsAsset(go);
            foreach (Component c in go._components.ToList())
            {
                if (!(c is MonoBehaviour b) || b._destroyed) continue;
                if (active && !b._awoken)
                {
                    b._awoken = true;
                    FillSerialized(b);
                    Call(b, "Awake");
                }
                bool on = active && b.enabled && b._awoken;
                if (on && !b._enabledCalled)
                {
                    b._enabledCalled = true;
                    Call(b, "OnEnable");
                }
                else if (!on && b._enabledCalled)
                {
                    b._enabledCalled = false;
                    Call(b, "OnDisable");
                }
                if (!active) foreach (Coroutine co in b._coroutines) co._done = true;
            }
            if (children) foreach (Transform t in go.transform._children.ToList()) Sync(t._gameObject, true);
        }

        internal static void ActiveChanged(GameObject go) { Sync(go, true); }
        internal static void ParentChanged(GameObject go, bool wasActive) { Sync(go, true); }
        internal static void RefreshEnabled(Behaviour b) { Sync(b._gameObject, false); }

        // Placeholders for missing scene content -------------------------------

        /// <summary>A GetComponent of a concrete engine or library type that the object lacks adds a blank one.</summary>
        internal static Component Placeholder(GameObject go, Type type)
        {
            if (go._destroyed || type.Assembly != _engine || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)
                || type == typeof(Transform) || type.GetConstructor(Type.EmptyTypes) == null) return null;
            return AddComponent(go, type);
        }

        internal static Transform PlaceholderChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>As a scene loads, every waking object's fields are set before the first Awake runs.</summary>
        static void FillTree(Transform t)
        {
            if (!t._gameObject._activeSelf || IsAsset(t._gameObject)) return;
            foreach (Component c in t._gameObject._components)
                if (c is MonoBehaviour b && !b._awoken) FillSerialized(b);
            foreach (Transform ch in t._children) FillTree(ch);
        }

        /// <summary>Null serialized fields of the project's components get what loading a scene would leave:
        /// engine and library objects as blank children, empty lists, arrays and strings. It is done as the
        /// component wakes, so that what the start wires first stays.</summary>
        static void FillSerialized(MonoBehaviour c)
        {
            if (c.GetType().Assembly == _engine || ((MonoBehaviour)c)._filled) return;
            ((MonoBehaviour)c)._filled = true;
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(c, "");
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
                // A camera is a scene object that a prefab cannot hold: the code finds it by tag when unset.
                else if (t.Assembly == _engine && t != typeof(Camera) && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)))
                {
                    if (t != typeof(GameObject) && t != typeof(Transform) && (t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null))
                        continue;
                    Transform child = c.transform.Find(f.Name, false) ?? PlaceholderChild(c.transform, f.Name);
                    f.SetValue(c, t == typeof(GameObject) ? (object)child.gameObject
                                  : t == typeof(Transform) ? child : child.gameObject.GetComponent(t));
                }
            }
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t.Assembly != _engine; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
                        yield return f;
        }

        // Instantiate ------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Any other object that is not a GameObject, a component or a Texture2D comes back as
            // the same instance, where Unity's Instantiate returns a copy.
            if (src == null) return original is Texture2D tex ? tex.Copy() : original;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(src, map);
            foreach (KeyValuePair<object, object> p in map.ToList())
                if (p.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)p.Value, map);
            copy.name = src.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            if (place)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            Sync(copy, true);
            return original is Component oc ? (Object)map[oc] : copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name);
            go._activeSelf = src._activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc._gameObject = go;
                if (nc is Behaviour nb) nb._enabled = ((Behaviour)c)._enabled;
                go._components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform ch in src.transform._children)
            {
                if (ch._gameObject._destroyed) continue;
                GameObject cc = CopyTree(ch._gameObject, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engine = from.GetType().Assembly == _engine;
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity copies what it serializes; the stand-in's own types keep all their state.
                    if (t == typeof(MonoBehaviour) || t == typeof(Behaviour) || f.IsInitOnly) continue;
                    if (!engine && t.Assembly != _engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (f.IsNotSerialized && !engine) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                return na;
            }
            Type t = v?.GetType();
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in l) nl.Add(Remap(e, map));
                return nl;
            }
            if (t != null && t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.Assembly.FullName.StartsWith("System")
                && t.Assembly != typeof(object).Assembly)
            {
                // Unity copies a serializable class's fields into a new instance.
                if (map.TryGetValue(v, out object done)) return done;
                // An instance reached twice maps to one copy, so shared references stay shared;
                // Unity copies such classes inline, giving each field its own copy.
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                // Every field is copied, private and non-serialized ones too, while Unity copies
                // only the fields it serializes.
                for (Type tt = t; tt != null && tt != typeof(object); tt = tt.BaseType)
                    foreach (FieldInfo f in tt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(v), map));
                return copy;
            }
            // Any other reference, such as a dictionary, is shared by original and copy; Unity
            // does not serialize dictionaries, so its copy keeps the field's initial value.
            return v;
        }

        // Destroy ---------------------------------------------------------------

        internal static void DestroyLater(Object obj, float t) { _toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform ch in go.transform._children.ToList()) DestroyNow(ch._gameObject);
                foreach (Component c in go._components.ToList()) if (!(c is Transform)) DestroyNow(c);
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                go.transform._destroyed = true;
                go._destroyed = true;
                _all.Remove(go);
            }
            else if (obj is Transform tr) DestroyNow(tr._gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    if (b._enabledCalled) { b._enabledCalled = false; Call(b, "OnDisable"); }
                    foreach (Coroutine co in b._coroutines) co._done = true;
                    if (b._awoken) Call(b, "OnDestroy");
                }
                c._gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else obj._destroyed = true;
        }

        // Coroutines --------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            Coroutine co = new Coroutine { _owner = owner, _root = routine };
            co._stack.Push(routine);
            if (!owner._gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                co._done = true;
                return co;
            }
            owner._coroutines.Add(co);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            while (!co._done)
            {
                if (co._stack.Count == 0) { co._done = true; break; }
                IEnumerator top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    break;
                }
                if (!more) { co._stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co._stack.Push(nested); continue; }
                co._waitFor = y is WaitForSeconds w ? (object)(Time.time + w._seconds) : y;
                co._frame = _frame;
                return;
            }
            co._owner._coroutines.Remove(co);
            _coroutines.Remove(co);
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToList())
            {
                if (co._done || co._owner._destroyed) { co._done = true; co._owner._coroutines.Remove(co); _coroutines.Remove(co); continue; }
                object w = co._waitFor;
                if ((w is WaitForEndOfFrame) != endOfFrame) continue;
                if (co._frame == _frame && !(w is WaitForEndOfFrame)) continue;
                bool ready = w is float until ? Time.time >= until - 1e-4f
                           : w is WWW www ? www.isDone
                           : w is AsyncOperation op ? op.isDone
                           : w is Coroutine other ? other._done
                           : true;
                if (ready) Advance(co);
            }
        }

        internal static AsyncOperation LoadLevelAsync(string name)
        {
            _pendingScene = name;
            _pendingLoad = new AsyncOperation();
            return _pendingLoad;
        }
    }
}
