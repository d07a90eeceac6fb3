// Stand-in for DOTween (DG.Tweening): only the members the game scripts call, written from those
// callers. Tweens really interpolate over the engine's frames with the named eases; a Sequence
// plays Append/AppendInterval/Join; Kill/DOKill stop by target; OnComplete fires at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only five eases exist in this stub; DOTween defines many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutQuart, OutBack, InBack }

    /// <summary>
    /// Only Full exists in this stub, and DOShakePosition ignores it along with vibrato, randomness
    /// and snapping, picking a fresh random offset every frame. In DOTween those arguments shape
    /// the shake, and Harmonic is a second mode.
    /// </summary>
    public enum ShakeRandomnessMode { Full }

    public abstract class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool started;

        /// <summary>Moves to time t (seconds from the start).</summary>
        internal virtual void Goto(float t)
        {
            started = true;
            float p = duration <= 0 ? 1 : Math.Clamp(t / duration, 0, 1);
            Apply(Eased(p));
        }

        internal abstract void Apply(float p);

        float Eased(float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case Ease.OutBack: return 1 + c3 * (float)Math.Pow(t - 1, 3) + c1 * (float)Math.Pow(t - 1, 2);
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        readonly Func<Vector3, float, Vector3> value;
        Vector3 from;

        internal Tweener(object target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, float, Vector3> value)
        {
            this.target = target;
            this.duration = duration;
            this.get = get;
            this.set = set;
            this.value = value;
        }

        internal override void Apply(float p)
        {
            set(value(from, p));
        }

        internal override void Goto(float t)
        {
            if (!started) from = get();
            base.Goto(t);
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        float lastAt;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { DOTween.active.Remove(t); lastAt = duration; items.Add((duration, t)); duration += t.duration; return this; }

        public Sequence AppendInterval(float interval) { lastAt = duration; duration += interval; return this; }

        public Sequence Join(Tween t) { DOTween.active.Remove(t); items.Add((lastAt, t)); duration = Math.Max(duration, lastAt + t.duration); return this; }

        /// <summary>
        /// A sequence's own ease never takes effect in this stub, since this override skips
        /// Tween.Goto. DOTween eases the whole timeline when a sequence is given an ease.
        /// </summary>
        internal override void Goto(float t)
        {
            foreach (var (at, tween) in items)
                if (t >= at) tween.Goto(t - at);
        }

        internal override void Apply(float p) { }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        static DOTween() { Engine.FrameTick += Update; }

        internal static T Add<T>(T t) where T : Tween { active.Add(t); return t; }

        static void Update()
        {
            foreach (var t in active.ToList())
            {
                if (!active.Contains(t)) continue;
                if (t.target is UnityEngine.Object o && o == null) { active.Remove(t); continue; }
                t.elapsed += Time.deltaTime;
                t.Goto(t.elapsed);
                if (t.elapsed >= t.duration) { active.Remove(t); t.onComplete?.Invoke(); }
            }
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static int Kill(object target, bool complete = false)
        {
            var killed = active.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var t in killed)
            {
                active.Remove(t);
                if (complete) { t.Goto(t.duration); t.onComplete?.Invoke(); }
            }
            return killed.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        static readonly System.Random rng = new System.Random();

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () => new Vector3(target.alpha, 0, 0), v => target.alpha = v.x,
                (from, p) => new Vector3(from.x + (endValue - from.x) * p, 0, 0)));

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            DOTween.Add(new Tweener(target, duration, () => target.localScale, v => target.localScale = v,
                (from, p) => from + (new Vector3(endValue, endValue, endValue) - from) * p));

        /// <summary>Swings the scale around its start by a decaying punch and comes back to it.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.Add(new Tweener(target, duration, () => target.localScale, v => target.localScale = v,
                (from, p) => p >= 1 ? from : from + punch * (float)(Math.Sin(p * vibrato * Math.PI) * (1 - p) * elasticity))).SetEase(Ease.Linear);

        /// <summary>Moves the position randomly around its start, fading out, and puts it back.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
            bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            DOTween.Add(new Tweener(target, duration, () => target.localPosition, v => target.localPosition = v,
                (from, p) => p >= 1 ? from : from + new Vector3((float)(rng.NextDouble() * 2 - 1), (float)(rng.NextDouble() * 2 - 1), 0) * (strength * (fadeOut ? 1 - p : 1)))).SetEase(Ease.Linear);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
