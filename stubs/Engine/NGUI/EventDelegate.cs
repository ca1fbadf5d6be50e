// Stand-in for NGUI (EventDelegate): only the members the scripts call.
// A delegate is either a plain callback or a method found by name on a MonoBehaviour; lists of them are
// NGUI's event fields (onClick, onChange, onFinished ...).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    /// <summary>An argument read at call time from a field or property of an object.</summary>
    [Serializable]
    public class Parameter
    {
        UnityEngine.Object _obj;
        string _field;

        public Parameter(UnityEngine.Object obj, string field)
        {
            _obj = obj;
            _field = field;
        }

        internal object value
        {
            get
            {
                if (_obj == null) return null;
                if (string.IsNullOrEmpty(_field)) return _obj;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                PropertyInfo p = _obj.GetType().GetProperty(_field, flags);
                if (p != null) return p.GetValue(_obj);
                FieldInfo f = _obj.GetType().GetField(_field, flags);
                return f != null ? f.GetValue(_obj) : null;
            }
        }
    }

    Callback _callback;
    MonoBehaviour _target;
    string _methodName;
    MethodInfo _method;

    public Parameter[] parameters;

    public EventDelegate(Callback call)
    {
        _callback = call;
        parameters = new Parameter[0];
    }

    /// <summary>Calls target.methodName; one parameter slot per argument of that method.</summary>
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        _target = target;
        _methodName = methodName;
        for (Type t = target != null ? target.GetType() : null; t != null && _method == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == methodName && !m.IsGenericMethod)
                {
                    _method = m;
                    break;
                }
            }
        }
        parameters = new Parameter[_method != null ? _method.GetParameters().Length : 0];
    }

    /// <summary>A delegate whose MonoBehaviour was destroyed is skipped, as in NGUI.</summary>
    bool isValid
    {
        get
        {
            if (_callback != null)
            {
                UnityEngine.Object owner = _callback.Target as UnityEngine.Object;
                return (object)owner == null || owner != null;
            }
            return _target != null && _method != null;
        }
    }

    void Invoke()
    {
        if (_callback != null)
        {
            _callback();
            return;
        }
        object[] args = new object[parameters.Length];
        for (int i = 0; i < args.Length; i++)
            args[i] = parameters[i] != null ? parameters[i].value : null;
        _method.Invoke(_target, args);
    }

    bool SameAs(EventDelegate other)
    {
        if (other == null) return false;
        if (_callback != null || other._callback != null) return _callback == other._callback;
        return ReferenceEquals(_target, other._target) && _methodName == other._methodName;
    }

    public static void Add(List<EventDelegate> list, Callback callback)
    {
        Add(list, new EventDelegate(callback));
    }

    /// <summary>Adds once: a delegate equal to one already in the list is not added again.</summary>
    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null) return;
        foreach (EventDelegate d in list)
            if (ev.SameAs(d)) return;
        list.Add(ev);
    }

    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        list.Add(new EventDelegate(callback));
    }

    /// <summary>Runs each valid delegate in order; an exception is logged and the others still run.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        // By index, so a handler may add to the list while it runs.
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate d = list[i];
            if (d == null || !d.isValid) continue;
            try
            {
                d.Invoke();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
