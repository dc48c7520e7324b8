// Stand-in for DOTween: each tween moves its value over its duration on the frame loop, with delay, ease, speed, callbacks and kill.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool speedBased, ignoreTimeScale, started, killed;
        internal TweenCallback onComplete;
        internal Action begin;
        internal Action<float> apply;
        internal Func<float> distance;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                default: return t * (2 - t);
            }
        }

        // Advances the tween; returns false once it has ended.
        internal bool Advance(float dt)
        {
            if (killed) return false;
            elapsed += dt;
            if (elapsed < delay) return true;
            if (!started)
            {
                started = true;
                begin?.Invoke();
                if (speedBased && duration > 0) duration = distance() / duration;
            }
            float t = duration <= 0 ? 1 : Mathf.Clamp01((elapsed - delay) / duration);
            apply?.Invoke(t);
            if (t < 1) return true;
            killed = true;
            onComplete?.Invoke();
            return false;
        }

        internal void Complete()
        {
            if (killed) return;
            if (!started) { started = true; begin?.Invoke(); }
            apply?.Invoke(1);
            killed = true;
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked) { Player.OnFrame += Update; hooked = true; }
            tweens.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (var t in tweens.ToList())
                if (!t.Advance(t.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)) tweens.Remove(t);
        }

        internal static Tweener Make(object target, float duration, Action begin, Action<float> apply, Func<float> distance = null)
            => Add(new Tweener { target = target, duration = duration, begin = begin, apply = apply, distance = distance ?? (() => 1f) });

        /// <summary>
        /// To passes the raw t to the setter and never applies the ease, so SetEase has no effect
        /// on it in this stub, unlike DOTween, which eases To tweens as well (OutQuad by default).
        /// </summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => Make(null, duration, null, t => setter(startValue + (endValue - startValue) * t), () => Math.Abs(endValue - startValue));

        internal static Tweener Move(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 from = default;
            var tw = Make(target, duration, () => from = get(), null, () => Vector3.Distance(from, end));
            tw.apply = t => set(Vector3.Lerp(from, end, Tween.Evaluate(tw.ease, t)));
            return tw;
        }

        internal static Tweener Fade(object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            Color from = default;
            var tw = Make(target, duration, () => from = get(), null);
            tw.apply = t => set(Color.Lerp(from, end, Tween.Evaluate(tw.ease, t)));
            return tw;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Add(new Tweener { delay = delay, onComplete = callback, ignoreTimeScale = ignoreTimeScale, ease = Ease.Linear });
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null) return;
            if (complete) t.Complete();
            t.killed = true;
            DOTween.tweens.Remove(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetSpeedBased<T>(this T t) where T : Tween { t.speedBased = true; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored in this stub, unlike DOTween, which rounds the moved values to whole
        /// numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Move(target, () => target.position, v => target.position = v, endValue, duration);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => DOTween.Move(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Move(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            float from = 0;
            var tw = DOTween.Make(target, duration, () => from = target.orthographicSize, null, () => Math.Abs(endValue - from));
            tw.apply = t => target.orthographicSize = Mathf.Lerp(from, endValue, Tween.Evaluate(tw.ease, t));
            return tw;
        }

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
            => DOTween.Fade(target, () => target.GetColor(property), c => target.SetColor(property, c), endValue, duration);

        // A punch swings past the start value with a shrinking swing and settles back on it.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            // elasticity is ignored in this stub, unlike DOTween, where it sets how far the bounce
            // swings to the opposite side of the start scale.
            Vector3 from = default;
            return DOTween.Make(target, duration, () => from = target.localScale,
                t => target.localScale = t >= 1 ? from : from + punch * ((1 - t) * Mathf.Sin(t * vibrato * Mathf.PI)));
        }

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            // vibrato, randomness and snapping are ignored in this stub, with a fresh random
            // offset each frame, unlike DOTween, which uses vibrato and randomness to set how
            // often and in which directions it shakes.
            Vector3 from = default;
            return DOTween.Make(target, duration, () => from = target.localPosition, t =>
            {
                float k = t >= 1 ? 0 : fadeOut ? 1 - t : 1;
                target.localPosition = from + Vector3.Scale(strength, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), 0)) * k;
            });
        }

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10,
            float randomness = 90, bool snapping = false, bool fadeOut = true)
            => target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);

        public static int DOKill(this Component target, bool complete = false)
        {
            var mine = DOTween.tweens.Where(t => ReferenceEquals(t.target, target)).ToList();
            foreach (var t in mine) t.Kill(complete);
            return mine.Count;
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOColor(this UnityEngine.UI.Image target, Color endValue, float duration)
            => DOTween.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => DOTween.Fade(target, () => target.color, c => target.color = c, endValue, duration);
    }
}
