// Stand-in for the DOTween tweening library (DG.Tweening), written from the project's calls:
// tweens of float, Color, Vector3 and of a rotation to Euler angles, sequences and AudioSource
// fades, advanced by the engine's clock each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only these two eases exist in this stub, while DOTween has many more; as in DOTween, a new
    /// tween here defaults to OutQuad.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad
    }

    public class Tween
    {
        internal float duration, elapsed;
        internal bool autoKill = true, playing = true, complete, started;
        internal Ease ease = Ease.OutQuad;

        internal virtual void Begin()
        {
        }

        internal virtual void Apply(float t)
        {
        }

        private float Eval(float t)
        {
            return ease == Ease.Linear ? t : 1 - (1 - t) * (1 - t);
        }

        /// <summary>Puts the tween at a time from its start and applies its value there.</summary>
        internal virtual void SetElapsed(float time)
        {
            if (!started)
            {
                started = true;
                Begin();
            }
            elapsed = Math.Min(time, duration);
            Apply(Eval(duration <= 0 ? 1 : elapsed / duration));
            complete = elapsed >= duration;
            if (complete) playing = false;
        }

        public bool IsPlaying()
        {
            return playing;
        }

        public bool IsComplete()
        {
            return complete;
        }

        public void Goto(float to, bool andPlay = false)
        {
            complete = false;
            SetElapsed(to);
            playing = andPlay && !complete;
            if (playing) DOTween.Track(this);
        }

        public void Play()
        {
            if (!complete) playing = true;
            DOTween.Track(this);
        }
    }

    public class Tweener : Tween
    {
        internal Action begin;
        internal Action<float> apply;

        internal override void Begin()
        {
            begin();
        }

        internal override void Apply(float t)
        {
            apply(t);
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();

        /// <summary>
        /// Append is accepted at any time here, whereas DOTween refuses to add to a sequence once
        /// it has started.
        /// </summary>
        public Sequence Append(Tween t)
        {
            DOTween.Untrack(t);
            t.playing = false;
            items.Add(t);
            duration += t.duration;
            return this;
        }

        internal override void SetElapsed(float time)
        {
            elapsed = Math.Min(time, duration);
            float start = 0;
            foreach (Tween t in items)
            {
                if (elapsed < start) break;
                if (!t.complete || elapsed - start < t.duration) t.SetElapsed(elapsed - start);
                start += t.duration;
            }
            complete = elapsed >= duration;
            if (complete) playing = false;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> active = new List<Tween>();

        /// <summary>
        /// Init does nothing in this stub, unlike DOTween, which sets up its engine and settings
        /// here.
        /// </summary>
        public static void Init()
        {
        }

        internal static void Track(Tween t)
        {
            if (!active.Contains(t)) active.Add(t);
        }

        internal static void Untrack(Tween t)
        {
            active.Remove(t);
        }

        internal static void Clear()
        {
            active.Clear();
        }

        /// <summary>Advances every playing tween by dt; a setter that throws kills its tween.</summary>
        internal static void Step(float dt)
        {
            foreach (Tween t in active.ToArray())
            {
                if (!t.playing) continue;
                try
                {
                    t.SetElapsed(t.elapsed + dt);
                }
                catch (Exception e)
                {
                    Debug.Log("[tween] killed: " + e.Message);
                    active.Remove(t);
                    continue;
                }
                if (t.complete && t.autoKill) active.Remove(t);
            }
        }

        private static Tweener Make<T>(DOGetter<T> getter, Func<T, float, T> lerp, DOSetter<T> setter, float duration)
        {
            T from = default(T);
            Tweener t = new Tweener { duration = Math.Max(0, duration) };
            t.begin = () => from = getter();
            t.apply = k => setter(lerp(from, k));
            Track(t);
            return t;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, (a, k) => a + (endValue - a) * k, setter, duration);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, (a, k) => Color.Lerp(a, endValue, k), setter, duration);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, (a, k) => Vector3.Lerp(a, endValue, k), setter, duration);
        }

        /// <summary>A rotation driven from its Euler angles to the given ones.</summary>
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            DOGetter<Vector3> euler = () => getter().eulerAngles;
            return Make(euler, (a, k) => Vector3.Lerp(a, endValue, k), v => setter(Quaternion.Euler(v)), duration);
        }

        public static Sequence Sequence()
        {
            Sequence s = new Sequence();
            Track(s);
            return s;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, x => target.volume = x, endValue, duration);
        }
    }
}
