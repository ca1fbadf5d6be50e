// Stand-in for the Unity engine's object model (UnityEngine.Object, Component, Behaviour, MonoBehaviour):
// headless, only the members the scripts call, with the run-time rules their results depend on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }

        // Unity's fake null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a._destroyed, bn = (object)b == null || b._destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && _destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            Host.DestroyLater(obj, t);
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // As in Unity, only a root object is kept.
            if (go != null && go.transform.parent == null) go._keepOnLoad = true;
            else if (go != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects");
        }

        public static Object Instantiate(Object original)
        {
            return Host.Clone(original, null, false, Vector3.zero, Quaternion.identity);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Host.Clone(original, null, true, position, rotation);
        }
        public static Object Instantiate(Object original, Transform parent)
        {
            return Host.Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }


        public static void print(object message) { Debug.Log(message); }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _enabledCalled;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_gameObject != null) Host.RefreshEnabled(this);
            }
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal object _waitFor;
        internal int _frame;
        internal bool _done;
        internal IEnumerator _root;
        internal string _name;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();
        internal bool _awoken, _started, _filled;

        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in _coroutines) if (c._root == routine) c._done = true; }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine._done = true; }
        public Coroutine StartCoroutine(string methodName)
        {
            Coroutine co = StartCoroutine(Host.Call(this, methodName) as IEnumerator);
            if (co != null) co._name = methodName;
            return co;
        }
        // As in Unity, a name stops only coroutines started by name.
        public void StopCoroutine(string methodName) { foreach (Coroutine c in _coroutines) if (c._name == methodName) c._done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in _coroutines) c._done = true; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
