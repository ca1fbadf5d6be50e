// Stand-in for NGUI (UITweener, TweenPosition, TweenScale, TweenAlpha): only the members the scripts call.
// A tween is a MonoBehaviour that, while enabled, moves its factor over 'duration' seconds of game time
// (after 'delay'), reaches the end value, disables itself and then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool _started;
    float _startTime;
    float _factor;
    float _direction = 1f;

    protected void Update()
    {
        if (!_started)
        {
            _started = true;
            _startTime = Time.time + delay;
        }
        if (Time.time < _startTime) return;

        _factor += duration > 0f ? _direction * Time.deltaTime / duration : _direction;
        bool done = _direction > 0f ? _factor >= 1f : _factor <= 0f;
        if (!done)
        {
            Sample(_factor, false);
            return;
        }
        _factor = Mathf.Clamp01(_factor);
        Sample(_factor, true);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    /// <summary>Plays towards the end (forward) or back towards the start; the first step is taken at once.</summary>
    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        if (!enabled)
        {
            enabled = true;
            _started = false;
        }
        Update();
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    /// <summary>Back to where the current direction starts: from when playing forward, to when in reverse.</summary>
    public void ResetToBeginning()
    {
        _started = false;
        _factor = _direction < 0f ? 1f : 0f;
        Sample(_factor, false);
    }

    public void Sample(float factor, bool isFinished)
    {
        OnUpdate(Mathf.Clamp01(factor), isFinished);
    }

    /// <summary>Applies the value at factor 0..1.</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>The object's tween of type T (added if missing), set to play forward from the start over duration.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp._started = false;
        comp._factor = 0f;
        comp._direction = 1f;
        comp.duration = duration;
        comp.enabled = true;
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localPosition = from * (1f - factor) + to * factor;
    }

    /// <summary>Moves the object from where it is to pos (local) over duration.</summary>
    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.transform.localPosition;
        comp.to = pos;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    /// <summary>When set, each step asks the UITable above the object to lay out again.</summary>
    public bool updateTable;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        transform.localScale = from * (1f - factor) + to * factor;
        if (!updateTable) return;
        for (Transform t = transform.parent; t != null; t = t.parent)
        {
            // By name, so that a parent without a table does not get a blank one.
            UITable table = t.GetComponent("UITable") as UITable;
            if (table != null)
            {
                table.repositionNow = true;
                break;
            }
        }
    }

    /// <summary>Scales the object from its scale to scale over duration.</summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.transform.localScale;
        comp.to = scale;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float _alpha = 1f;

    /// <summary>The alpha of the widget or panel on the object (or the first one under it).</summary>
    public float value
    {
        get
        {
            UIRect rect = Rect();
            return rect != null ? rect.alpha : _alpha;
        }
        set
        {
            _alpha = value;
            UIRect rect = Rect();
            if (rect != null) rect.alpha = value;
        }
    }

    UIRect Rect()
    {
        UIRect[] rects = GetComponentsInChildren<UIRect>(true);
        return rects.Length > 0 ? rects[0] : null;
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    /// <summary>Fades the object from its alpha to alpha over duration.</summary>
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
