// Stand-in for DOTween (DG.Tweening): tweens and sequences advanced by the frame loop over their
// duration. Every ease is linear (the ease set is not read). A tween's end value is exact; punch
// tweens return to their start; a tween whose target is destroyed stops without callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStubs;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InQuad, InOutQuint, InBack, OutBack, OutBounce }

    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal TweenCallback onComplete, onUpdate;
        internal bool active = true;
        internal Sequence parent;
        internal float position;
        internal int completedLoops;

        internal bool TargetAlive => !(target is Object o) || o != null;
        internal virtual bool Alive => TargetAlive;

        /// <summary>Sets the animated values for a time within one loop (0..duration).</summary>
        internal abstract void Render(float time, bool callbacks);
        internal virtual void Rewind() { }

        /// <summary>Top-level step: moves time on, loops, completes.</summary>
        internal void Advance(float dt)
        {
            position += dt;
            while (active)
            {
                if (position < duration)
                {
                    Render(position, true);
                    onUpdate?.Invoke();
                    return;
                }
                Render(duration, true);
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    onUpdate?.Invoke();
                    Finish(true);
                    return;
                }
                position -= duration;
                Rewind();
                if (duration <= 0f) { onUpdate?.Invoke(); return; }
            }
        }

        internal void Finish(bool fireComplete)
        {
            active = false;
            if (this is Sequence s)
                foreach (var item in s.items) item.tween.active = false;
            if (fireComplete) onComplete?.Invoke();
        }

        /// <summary>Jumps to the end and fires OnComplete; nested callbacks only withCallbacks. Infinite loops can't complete.</summary>
        internal void DoComplete(bool withCallbacks)
        {
            if (!active || parent != null || loops < 0) return;
            Render(duration, withCallbacks);
            onUpdate?.Invoke();
            Finish(true);
        }
    }

    public class Tweener : Tween
    {
        Action begin;
        Action<float> apply;
        bool begun;

        /// <summary>begin captures the start value; apply(t) sets the value for t in 0..1 (exact end at 1).</summary>
        internal static Tweener Create(object target, float duration, Action begin, Action<float> apply)
        {
            var t = new Tweener { target = target, duration = duration, begin = begin, apply = apply };
            DOTween.Add(t);
            return t;
        }

        internal override void Render(float time, bool callbacks)
        {
            if (!begun) { begun = true; begin(); }
            apply(duration <= 0f ? 1f : Mathf.Clamp01(time / duration));
        }
    }

    public sealed class Sequence : Tween
    {
        internal sealed class Item
        {
            public float at;
            public Tween tween;
            public bool done;
        }

        internal readonly List<Item> items = new List<Item>();

        internal override bool Alive => items.All(i => !i.tween.active || i.tween.TargetAlive);

        internal void Add(float at, Tween t)
        {
            DOTween.running.Remove(t);
            t.parent = this;
            items.Add(new Item { at = at, tween = t });
            // Stable order by start time, so chained tweens on one target run in turn.
            var sorted = items.OrderBy(i => i.at).ToList();
            items.Clear();
            items.AddRange(sorted);
            duration = Math.Max(duration, at + t.duration * Math.Max(1, t.loops));
        }

        internal override void Render(float time, bool callbacks)
        {
            foreach (var item in items.ToArray())
            {
                if (item.done || !item.tween.active || time < item.at) continue;
                var t = item.tween;
                float local = Math.Min(time - item.at, t.duration);
                t.Render(local, callbacks);
                if (callbacks) t.onUpdate?.Invoke();
                if (time - item.at >= t.duration)
                {
                    item.done = true;
                    if (callbacks) t.onComplete?.Invoke();
                }
            }
        }

        internal override void Rewind()
        {
            foreach (var item in items) item.done = false;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        static DOTween()
        {
            Engine.AfterUpdate += Tick;
        }

        internal static void Add(Tween t) => running.Add(t);

        static void Tick(float dt)
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active || t.parent != null) continue;
                if (!t.Alive) { t.Finish(false); continue; }
                try { t.Advance(dt); }
                catch (Exception e) { Engine.Report(e); t.Finish(false); }
            }
            running.RemoveAll(t => !t.active || t.parent != null);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        /// <summary>True while a live tween animates the target, also one nested in a running sequence.</summary>
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
            => OnTarget(targetOrId).Any();

        /// <summary>The live tweens animating a target: top-level ones and ones nested in live sequences.</summary>
        internal static IEnumerable<Tween> OnTarget(object target)
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active || !t.Alive) continue;
                if (Equals(t.target, target)) yield return t;
                if (t is Sequence s)
                    foreach (var item in s.items)
                        if (item.tween.active && Equals(item.tween.target, target)) yield return item.tween;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween => t;

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.duration += interval;
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Tweens play as soon as they are made, so this only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween => t;

        public static void Complete(this Tween t) => t.DoComplete(false);
    }

    public static class ShortcutExtensions
    {
        static float Punch(float t, int vibrato) => t >= 1f ? 0f : Mathf.Sin(Mathf.PI * Math.Max(1, vibrato) * t) * (1f - t);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return Tweener.Create(target, duration, () => start = target.localScale,
                t => target.localScale = t >= 1f ? endValue : Vector3.LerpUnclamped(start, endValue, t));
        }

        /// <summary>
        /// elasticity is not read here, unlike DOTween, where it sets how far the punch swings back
        /// past the start value.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var start = Vector3.zero;
            return Tweener.Create(target, duration, () => start = target.localScale,
                t => target.localScale = start + punch * Punch(t, vibrato));
        }

        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var start = Quaternion.identity;
            return Tweener.Create(target, duration, () => start = target.localRotation,
                t => target.localRotation = t >= 1f ? start : start * Quaternion.Euler(punch * Punch(t, vibrato)));
        }

        /// <summary>Fast: to the end angles by the shortest way; LocalAxisAdd: turns by endValue about the local axes.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var start = Quaternion.identity;
            var startEuler = Vector3.zero;
            if (mode == RotateMode.LocalAxisAdd)
                return Tweener.Create(target, duration, () => start = target.rotation,
                    t => target.rotation = start * Quaternion.Euler(endValue * t));
            var end = Quaternion.Euler(endValue);
            return Tweener.Create(target, duration, () => startEuler = target.rotation.eulerAngles,
                t =>
                {
                    if (t >= 1f) { target.rotation = end; return; }
                    var change = new Vector3(Mathf.DeltaAngle(startEuler.x, endValue.x), Mathf.DeltaAngle(startEuler.y, endValue.y), Mathf.DeltaAngle(startEuler.z, endValue.z));
                    target.rotation = Quaternion.Euler(startEuler + change * t);
                });
        }

        /// <summary>
        /// snapping is not read here, nor in DOAnchorPosY or DOPunchAnchorPos; in DOTween, true
        /// rounds the animated values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var start = Vector2.zero;
            return Tweener.Create(target, duration, () => start = target.anchoredPosition,
                t => target.anchoredPosition = t >= 1f ? endValue : start + (endValue - start) * t);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return Tweener.Create(target, duration, () => start = target.anchoredPosition.y,
                t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, t >= 1f ? endValue : start + (endValue - start) * t));
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            var start = Vector2.zero;
            return Tweener.Create(target, duration, () => start = target.anchoredPosition,
                t => target.anchoredPosition = start + punch * Punch(t, vibrato));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0f;
            return Tweener.Create(target, duration, () => start = target.alpha,
                t => target.alpha = t >= 1f ? endValue : start + (endValue - start) * t);
        }

        /// <summary>Kills the tweens animating this target (also ones nested in sequences); no OnComplete.</summary>
        public static int DOKill(this Component target)
        {
            // Unlike DOTween's DOKill, this takes no complete argument, so the tweens are never
            // jumped to their end value first; they simply stop.
            var list = DOTween.OnTarget(target).ToList();
            foreach (var t in list) t.Finish(false);
            return list.Count;
        }

        /// <summary>Completes the top-level tweens animating this target.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            var list = DOTween.OnTarget(target).Where(t => t.parent == null && t.loops >= 0).ToList();
            foreach (var t in list) t.DoComplete(withCallbacks);
            return list.Count;
        }
    }
}
