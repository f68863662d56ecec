// Stand-in for the DOTween package (DG.Tweening): Transform tweens (DOMove, DOLocalMove, DOLocalMoveY, DOLocalJump),
// their settings, and killing by id or target. Tweens advance in the host's FramePhase.Tweens each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub has only these two curves, while DOTween's Ease enum has many more, such as Linear
    /// and InOutQuad, so code that names any other ease will not compile against it.
    /// </summary>
    public enum Ease
    {
        OutQuad,
        InBack
    }

    /// <summary>
    /// A running tween. It waits its delay, then takes its start value, eases from it to the end over the duration
    /// (repeating for its loops, -1 forever), then calls onComplete. It dies quietly when its target is destroyed.
    /// </summary>
    public abstract class Tween
    {
        public object id;
        public TweenCallback onComplete;

        internal Ease ease = Ease.OutQuad;
        internal bool independentUpdate;
        internal float delay;
        internal int loops = 1;

        internal Object target;
        internal float duration;
        internal bool killed;
        private float waited;
        private float position;
        private int loopsDone;
        private bool started;

        internal abstract void Begin();

        internal abstract void Apply(float eased);

        /// <summary>Advances by dt seconds; true when the tween has finished.</summary>
        internal bool Advance(float dt)
        {
            if (!started)
            {
                waited += dt;
                if (waited < delay)
                {
                    return false;
                }
                dt = waited - delay;
                started = true;
                Begin();
            }

            if (duration <= 0f)
            {
                Apply(1f);
                return loops >= 0;
            }

            position += dt;
            while (position >= duration)
            {
                loopsDone++;
                if (loops >= 0 && loopsDone >= Math.Max(1, loops))
                {
                    Apply(1f);
                    return true;
                }
                position -= duration;
            }

            float t = position / duration;
            Apply(Evaluate(ease, t));
            return false;
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InBack:
                    const float overshoot = 1.70158f;
                    return t * t * ((overshoot + 1f) * t - overshoot);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public sealed class Tweener : Tween
    {
        private readonly Action begin;
        private readonly Action<float> apply;

        internal Tweener(Object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            this.apply = apply;
        }

        internal override void Begin()
        {
            begin();
        }

        internal override void Apply(float eased)
        {
            apply(eased);
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Host.Register(FramePhase.Tweens, Step);
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            tweens.Add(tween);
            return tween;
        }

        /// <summary>Kills (without completing) every tween whose id or target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId)
        {
            if (targetOrId == null)
            {
                return 0;
            }

            int count = 0;
            foreach (Tween tween in tweens)
            {
                if (!tween.killed && (ReferenceEquals(tween.target, targetOrId) || Equals(tween.id, targetOrId)))
                {
                    tween.killed = true;
                    count++;
                }
            }
            return count;
        }

        private static void Step()
        {
            // Tweens created while stepping (for example in an onComplete) start next frame.
            int count = tweens.Count;
            for (int i = 0; i < count; i++)
            {
                Tween tween = tweens[i];
                if (tween.killed)
                {
                    continue;
                }
                if (tween.target == null)
                {
                    tween.killed = true;
                    continue;
                }

                float dt = tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                bool done;
                try
                {
                    done = tween.Advance(dt);
                }
                catch (Exception e)
                {
                    tween.killed = true;
                    Debug.LogException(e);
                    continue;
                }

                if (done)
                {
                    tween.killed = true;
                    try
                    {
                        tween.onComplete?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            tweens.RemoveAll(t => t.killed);
        }
    }

    public static class ShortcutExtensions
    {
        private static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(new Tweener(target, duration,
                () => start = target.position,
                t => target.position = Lerp(start, endValue, t)));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(new Tweener(target, duration,
                () => start = target.localPosition,
                t => target.localPosition = Lerp(start, endValue, t)));
        }

        /// <summary>Moves only the local y; with snapping the value is rounded to whole units.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float start = 0f;
            return DOTween.Add(new Tweener(target, duration,
                () => start = target.localPosition.y,
                t =>
                {
                    float y = start + (endValue - start) * t;
                    Vector3 p = target.localPosition;
                    target.localPosition = new Vector3(p.x, snapping ? Mathf.Round(y) : y, p.z);
                }));
        }

        /// <summary>Moves to endValue while hopping numJumps times jumpPower high (a parabola per jump).</summary>
        public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            // This stub returns one Tweener that works out the hops itself, whereas DOTween's
            // DOLocalJump returns a Sequence, so code that uses the result as a Sequence will not
            // build here.
            Vector3 start = Vector3.zero;
            int jumps = Math.Max(1, numJumps);
            return DOTween.Add(new Tweener(target, duration,
                () => start = target.localPosition,
                t =>
                {
                    float hop = t * jumps;
                    hop -= (float)Math.Floor(hop);
                    if (t >= 1f)
                    {
                        hop = 0f;
                    }
                    target.localPosition = Lerp(start, endValue, t) + Vector3.up * (jumpPower * 4f * hop * (1f - hop));
                }));
        }

        /// <summary>Kills (without completing) every tween on this transform; returns how many.</summary>
        public static int DOKill(this Transform target)
        {
            return DOTween.Kill(target);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>True: the tween runs on real (unscaled) time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>Number of cycles; -1 repeats forever (and never completes).</summary>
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
    }
}
