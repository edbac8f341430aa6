// Stand-in for DOTween (DG.Tweening): tweens of transforms, cameras and plain values that run on
// the engine's simulated clock, one step per frame after their delay, and fire OnComplete at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only three eases exist here, where DOTween offers many. A tween with no ease set follows
    /// 1-(1-t)², which matches DOTween's default OutQuad.
    /// </summary>
    public enum Ease { OutCubic, InOutCubic, InOutSine }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal Ease? ease;
        internal TweenCallback onComplete;
        internal bool killed;

        /// <summary>Moves the tween on by dt seconds; true once it has reached its end.</summary>
        internal bool Step(float dt)
        {
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return false;
                dt = -delay;
                delay = 0;
            }
            return Run(dt);
        }
        internal abstract bool Run(float dt);

        internal void Complete()
        {
            killed = true;
            try { onComplete?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
        }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            DOTween.running.Remove(this);
            if (complete) { Run(float.MaxValue); Complete(); }
            killed = true;
        }

        /// <summary>
        /// Play does nothing in this stub. Tweens already run from the moment they are created, as
        /// DOTween's do by default, and this stub cannot pause a tween, so there is never anything
        /// for Play to resume.
        /// </summary>
        public void Play() { }
    }

    public sealed class Tweener : Tween
    {
        readonly float duration;
        readonly Func<Action<float>> begin;
        Action<float> apply;
        float elapsed;

        /// <summary>begin reads the start value when the tween starts and gives what applies an eased 0..1 progress.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override bool Run(float dt)
        {
            if (apply == null) apply = begin();
            elapsed = Math.Min(elapsed + dt, Math.Max(duration, 0f));
            float t = duration > 0 ? elapsed / duration : 1f;
            apply(Eased(t));
            return t >= 1f;
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }
    }

    /// <summary>Tweens played one after another.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<Tween> items = new List<Tween>();
        int index;

        public Sequence Append(Tween t)
        {
            DOTween.running.Remove(t);
            items.Add(t);
            return this;
        }

        internal override bool Run(float dt)
        {
            while (index < items.Count)
            {
                var current = items[index];
                if (!current.Step(dt)) return false;
                current.Complete();
                index++;
                // Time left over after one tween ends is dropped here. The next tween only applies
                // its start value on this frame and begins moving on the following one, so a
                // sequence falls about a frame behind for each item. DOTween's sequences instead
                // run all their items on one timeline.
                if (dt != float.MaxValue) dt = 0;
            }
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        internal static T Start<T>(T tween) where T : Tween
        {
            if (Engine.Hook(Update)) running.Clear();
            running.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (var t in running.ToList())
            {
                if (t.killed || !running.Contains(t)) continue;
                if (t.target is UnityEngine.Object o && o == null) { running.Remove(t); t.killed = true; continue; }
                bool done;
                try { done = t.Step(Time.deltaTime); }
                catch (Exception ex) { Debug.LogException(ex); done = true; }
                if (!done) continue;
                running.Remove(t);
                t.Complete();
            }
        }

        internal static int Kill(object target, bool complete)
        {
            var mine = running.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var t in mine) t.Kill(complete);
            return mine.Count;
        }

        internal static Tweener Value(object target, float duration, Func<float> getter, Action<float> setter, float end)
        {
            return Start(new Tweener(target, duration, () => { float from = getter(); return t => setter(from + (end - from) * t); }));
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return Value(null, duration, getter, setter, endValue);
        }
        public static Tweener To(Func<int> getter, Action<int> setter, int endValue, float duration)
        {
            return Value(null, duration, () => getter(), v => setter((int)Math.Round(v)), endValue);
        }
        public static Tweener To(Func<Color> getter, Action<Color> setter, Color endValue, float duration)
        {
            return Start(new Tweener(null, duration, () => { var from = getter(); return t => setter(Color.Lerp(from, endValue, t)); }));
        }
        /// <summary>A value that runs from one number to another and is only handed to the setter.</summary>
        public static Tweener To(Action<float> setter, float startValue, float endValue, float duration)
        {
            return Value(null, duration, () => startValue, setter, endValue);
        }

        public static Sequence Sequence() { return Start(new Sequence()); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static Tweener Move(Transform target, float duration, Func<Vector3> from, Vector3 end, Action<Vector3> set)
        {
            return DOTween.Start(new Tweener(target, duration, () => { var start = from(); return t => set(Vector3.LerpUnclamped(start, end, t)); }));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Move(target, duration, () => target.localPosition, endValue, v => target.localPosition = v);
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue);
        }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.localPosition.y, v => { var p = target.localPosition; p.y = v; target.localPosition = p; }, endValue);
        }
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.localPosition.z, v => { var p = target.localPosition; p.z = v; target.localPosition = p; }, endValue);
        }
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Move(target, duration, () => target.position, endValue, v => target.position = v);
        }
        /// <summary>Moves by an offset, adding only its own change each frame so that other moves of the same transform add up.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            var applied = Vector3.zero;
            return DOTween.Start(new Tweener(target, duration, () => t =>
            {
                var now = byValue * t;
                target.localPosition += now - applied;
                applied = now;
            }));
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Move(target, duration, () => target.localScale, new Vector3(endValue, endValue, endValue), v => target.localScale = v);
        }
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue);
        }
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue);
        }
        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return DOTween.Value(target, duration, () => target.orthographicSize, v => target.orthographicSize = v, endValue);
        }

        /// <summary>Stops the tweens of this component; with complete, they jump to their end and fire OnComplete.</summary>
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }
}
