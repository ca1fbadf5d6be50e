// Stand-in for iTween (global iTween component and iTween.EaseType): only MoveTo, MoveBy, RotateTo, RotateBy,
// ScaleTo with a Hashtable and Hash(...). Each call adds an iTween component to the target that waits
// `delay`, animates over `time` (1 s when not given) and, at the end, sends `onComplete` (with
// `onCompleteParams`) to `onCompleteTarget` or the target itself, then removes itself.
// Keys are matched case-insensitively by their text, so char keys ('x') work too; numbers may be int, float
// or double. Unknown keys (such as a misspelt "isloacal") are ignored.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // Ease names may also be given as strings ("easeOutCubic", "easeInOutBack", ...).
    public enum EaseType { linear, easeInCubic, easeOutQuad }

    enum Kind { MoveTo, MoveBy, RotateTo, RotateBy, ScaleTo }

    Kind _kind;
    Dictionary<string, object> _args;
    float _time, _delay, _elapsed, _last;
    string _ease;
    bool _started, _done;
    Action<float> _apply;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateTo); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }

    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        if (target == null) return;
        Dictionary<string, object> a = new Dictionary<string, object>();
        foreach (DictionaryEntry e in args) a[e.Key.ToString().ToLowerInvariant()] = e.Value;
        iTween tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._args = a;
        tween._time = Number(a, "time", 1f);
        tween._delay = Number(a, "delay", 0f);
        object ease;
        tween._ease = a.TryGetValue("easetype", out ease) && ease != null ? ease.ToString() : "linear";
    }

    void Update()
    {
        if (_done) return;
        _elapsed += Time.deltaTime;
        if (_elapsed < _delay) return;
        if (!_started)
        {
            _started = true;
            _apply = Begin();
        }
        float p = _time <= 0f ? 1f : Mathf.Clamp01((_elapsed - _delay) / _time);
        _apply(p >= 1f ? 1f : Eased(p));
        if (p < 1f) return;
        _done = true;
        Destroy(this);
        object name, receiver, param;
        if (!_args.TryGetValue("oncomplete", out name) || name == null) return;
        _args.TryGetValue("oncompleteparams", out param);
        GameObject to = _args.TryGetValue("oncompletetarget", out receiver) && receiver is GameObject go ? go : gameObject;
        if (to != null) to.SendMessage(name.ToString(), param, SendMessageOptions.DontRequireReceiver);
    }

    // Reads the start values and returns what puts the object at eased position p (1 = end).
    Action<float> Begin()
    {
        Transform t = transform;
        bool local = _args.TryGetValue("islocal", out object l) && l is bool b && b;
        switch (_kind)
        {
            case Kind.MoveTo:
            {
                Vector3 from = local ? t.localPosition : t.position;
                bool[] set;
                Vector3 to = Target(from, "position", out set);
                return p =>
                {
                    Vector3 v = local ? t.localPosition : t.position;
                    Vector3 now = Vector3.LerpUnclamped(from, to, p);
                    if (set[0]) v.x = now.x;
                    if (set[1]) v.y = now.y;
                    if (set[2]) v.z = now.z;
                    if (local) t.localPosition = v; else t.position = v;
                };
            }
            case Kind.MoveBy:
            {
                // Moves along the object's own axes, step by step, so a moving parent still carries it.
                Vector3 amount = Amount();
                return p => { t.Translate(amount * (p - _last), Space.Self); _last = p; };
            }
            case Kind.RotateBy:
            {
                // Amounts are whole turns about the object's own axes.
                Vector3 amount = Amount() * 360f;
                return p => { t.Rotate(amount * (p - _last), Space.Self); _last = p; };
            }
            case Kind.RotateTo:
            {
                Vector3 from = local ? t.localEulerAngles : t.eulerAngles;
                bool[] set;
                Vector3 to = Target(from, "rotation", out set);
                Vector3 turn = new Vector3(Shortest(from.x, to.x), Shortest(from.y, to.y), Shortest(from.z, to.z));
                return p =>
                {
                    Vector3 e = from + turn * p;
                    if (local) t.localEulerAngles = e; else t.eulerAngles = e;
                };
            }
            default:
            {
                Vector3 from = t.localScale;
                bool[] set;
                Vector3 to = Target(from, "scale", out set);
                return p => t.localScale = Vector3.LerpUnclamped(from, to, p);
            }
        }
    }

    // The end value: the whole vector under key, then any single x, y, z; set tells which axes were given.
    Vector3 Target(Vector3 from, string key, out bool[] set)
    {
        object whole;
        bool all = _args.TryGetValue(key, out whole) && whole is Vector3;
        Vector3 to = all ? (Vector3)whole : from;
        set = new bool[] { all || _args.ContainsKey("x"), all || _args.ContainsKey("y"), all || _args.ContainsKey("z") };
        to.x = Number(_args, "x", to.x);
        to.y = Number(_args, "y", to.y);
        to.z = Number(_args, "z", to.z);
        return to;
    }

    Vector3 Amount()
    {
        return new Vector3(Number(_args, "x", 0f), Number(_args, "y", 0f), Number(_args, "z", 0f));
    }

    static float Shortest(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    static float Number(Dictionary<string, object> a, string key, float fallback)
    {
        object v;
        if (!a.TryGetValue(key, out v) || v == null) return fallback;
        return Convert.ToSingle(v, CultureInfo.InvariantCulture);
    }

    // easeIn*: slow start, easeOut*: slow end, easeInOut*: both; Quad is square, the others cubic.
    float Eased(float p)
    {
        if (!_ease.StartsWith("ease", StringComparison.OrdinalIgnoreCase)) return p;
        float k = _ease.IndexOf("Quad", StringComparison.OrdinalIgnoreCase) >= 0 ? 2f : 3f;
        if (_ease.StartsWith("easeInOut", StringComparison.OrdinalIgnoreCase))
            return p < 0.5f ? (float)Math.Pow(2f * p, k) / 2f : 1f - (float)Math.Pow(2f - 2f * p, k) / 2f;
        if (_ease.StartsWith("easeIn", StringComparison.OrdinalIgnoreCase)) return (float)Math.Pow(p, k);
        return 1f - (float)Math.Pow(1f - p, k);
    }
}
