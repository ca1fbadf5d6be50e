// Stand-in for DOTween's extension methods (DG.Tweening.TweenSettingsExtensions and ShortcutExtensions):
// only the settings and Transform shortcuts the scripts call. Each shortcut tweens from the value the
// target has when the tween starts (after its delay, or when its sequence reaches it) to the end value.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // Adds t to the end of the sequence: it runs after everything appended before it.
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3 from = t.localPosition;
                return p => t.localPosition = Snap(Vector3.LerpUnclamped(from, endValue, p), snapping);
            });
        }

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3 from = t.position;
                return p => t.position = Snap(Vector3.LerpUnclamped(from, endValue, p), snapping);
            });
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                float from = t.localPosition.x;
                return p => { Vector3 v = t.localPosition; v.x = Snap(from + (endValue - from) * p, snapping); t.localPosition = v; };
            });
        }

        public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                float from = t.localPosition.z;
                return p => { Vector3 v = t.localPosition; v.z = Snap(from + (endValue - from) * p, snapping); t.localPosition = v; };
            });
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return new Tweener(t, duration, () =>
            {
                float from = t.position.y;
                return p => { Vector3 v = t.position; v.y = Snap(from + (endValue - from) * p, snapping); t.position = v; };
            });
        }

        // Fast: the shortest turn to the end angles.
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The mode argument is ignored. This stub always slerps along the shortest turn, where
            // DOTween's FastBeyond360 and axis-add modes can turn farther or about other axes.
            // DORotate below does the same.
            return new Tweener(t, duration, () =>
            {
                Quaternion from = t.localRotation, to = Quaternion.Euler(endValue);
                return p => t.localRotation = p >= 1f ? to : Quaternion.Slerp(from, to, p);
            });
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new Tweener(t, duration, () =>
            {
                Quaternion from = t.rotation, to = Quaternion.Euler(endValue);
                return p => t.rotation = p >= 1f ? to : Quaternion.Slerp(from, to, p);
            });
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return new Tweener(t, duration, () =>
            {
                Vector3 from = t.localScale;
                return p => t.localScale = Vector3.LerpUnclamped(from, endValue, p);
            });
        }

        // Kills the tweens started on this component; complete puts them at their end first.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        static float Snap(float v, bool snapping) { return snapping ? (float)Math.Round(v) : v; }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Snap(v.x, true), Snap(v.y, true), Snap(v.z, true)) : v;
        }
    }
}
