// Stand-in for DOTween (DG.Tweening): DOTween, Tween, Tweener, Sequence, TweenCallback and the enums.
// Only the members the scripts call. Tweens run over game time on a hidden runner object, reach their end
// values and fire OnComplete once; a tween whose target was destroyed stops quietly.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad }
    public enum RotateMode { Fast }
    public enum LogBehaviour { ErrorsOnly }

    public abstract class Tween
    {
        internal object target;          // what DOTween.Kill / DOKill match
        internal float delay, duration;
        internal Ease ease;
        internal TweenCallback onComplete;
        internal bool nested, killed, completed;
        bool _started;
        float _elapsed;

        internal Tween() { DOTween.Add(this); }

        internal float FullDuration { get { return delay + duration; } }

        // Root tweens: advance by the frame's time.
        internal void Advance(float dt)
        {
            _elapsed += dt;
            Goto(_elapsed);
        }

        // Sets the tween to time t since it was started (delay included).
        internal void Goto(float t)
        {
            if (killed || completed || t < delay) return;
            if (!_started)
            {
                _started = true;
                if (!Startup()) { killed = true; return; }
            }
            float p = duration <= 0f ? 1f : Math.Min((t - delay) / duration, 1f);
            if (!Apply(p >= 1f ? 1f : Eased(p))) { killed = true; return; }
            if (p < 1f) return;
            completed = true;
            if (onComplete == null) return;
            try { onComplete(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        float Eased(float p)
        {
            return ease == Ease.OutQuad ? 1f - (1f - p) * (1f - p) : p;
        }

        // Reads the start values; false when the target is gone.
        internal abstract bool Startup();
        // Puts the target at eased position p (1 = end); false when the target is gone.
        internal abstract bool Apply(float p);
    }

    public class Tweener : Tween
    {
        readonly Component _owner;
        readonly Func<Action<float>> _begin;
        Action<float> _set;

        // begin reads the start value and returns the setter for a position 0..1.
        internal Tweener(Component owner, float duration, Func<Action<float>> begin)
        {
            _owner = owner;
            target = owner;
            this.duration = duration;
            _begin = begin;
        }

        internal override bool Startup()
        {
            if (_owner == null) return false;
            _set = _begin();
            return true;
        }

        internal override bool Apply(float p)
        {
            if (_owner == null) return false;
            _set(p);
            return true;
        }
    }

    public class Sequence : Tween
    {
        // Each part starts at its time on the sequence's timeline; an interval is only time.
        readonly List<KeyValuePair<float, Tween>> _parts = new List<KeyValuePair<float, Tween>>();

        internal void Add(Tween t)
        {
            if (t == null || t.nested || t == this) return;
            t.nested = true;
            _parts.Add(new KeyValuePair<float, Tween>(duration, t));
            duration += t.FullDuration;
        }

        internal void AddInterval(float interval) { duration += interval; }

        internal override bool Startup() { return true; }

        internal override bool Apply(float p)
        {
            float time = p >= 1f ? float.PositiveInfinity : p * duration;
            foreach (KeyValuePair<float, Tween> part in _parts)
            {
                if (time < part.Key) break;
                part.Value.Goto(time - part.Key);
                if (part.Value.killed) return false;
            }
            return true;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static DOTweenRunner _runner;

        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            EnsureRunner();
        }

        public static Sequence Sequence() { return new Sequence(); }

        // Kills the running tweens of target (not the parts of a sequence); complete first puts them at their end.
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in _tweens.ToArray())
            {
                if (t.nested || t.killed || t.completed || !ReferenceEquals(t.target, target)) continue;
                if (complete) t.Goto(float.PositiveInfinity);
                t.killed = true;
                n++;
            }
            return n;
        }

        // Kills every tween without callbacks.
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in _tweens) t.killed = true;
            _tweens.Clear();
        }

        internal static void Add(Tween t)
        {
            EnsureRunner();
            _tweens.Add(t);
        }

        static void EnsureRunner()
        {
            if (_runner != null) return;
            GameObject go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<DOTweenRunner>();
        }

        internal static void Update(float dt)
        {
            foreach (Tween t in _tweens.ToArray())
                if (!t.nested) t.Advance(dt);
            _tweens.RemoveAll(t => t.nested || t.killed || t.completed);
        }
    }

    // The hidden object whose Update drives all tweens.
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() { DOTween.Update(Time.deltaTime); }
    }
}
