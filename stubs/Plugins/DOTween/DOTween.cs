// Replaces DOTween's DOTween class (DG.Tweening): creates tweens and sequences and holds the default settings.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Entry point for generic tweens and sequences.
    /// </summary>
    public static class DOTween
    {
        /// <summary>
        /// Overshoot (Back eases) or amplitude (Elastic eases) used when a tween sets none.
        /// </summary>
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;

        /// <summary>
        /// Period of Elastic eases used when a tween sets none (0 lets the ease pick its own).
        /// </summary>
        public static float defaultEasePeriod = 0f;

        internal const Ease defaultEaseType = Ease.OutQuad;

        /// <summary>
        /// Tweens a float from its current value to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f));
        }

        /// <summary>
        /// Tweens a Vector2 from its current value to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f));
        }

        /// <summary>
        /// Tweens a Vector3 from its current value to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f));
        }

        /// <summary>
        /// Tweens a Color from its current value to <paramref name="endValue"/>.
        /// </summary>
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add(new TweenerCore<Color>(getter, setter, endValue, duration, LerpColor));
        }

        /// <summary>
        /// Tweens a rotation to the Euler angles <paramref name="endValue"/>, turning each axis the short way.
        /// </summary>
        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            return Add(new TweenerCore<Vector3>(
                () => getter().eulerAngles,
                v => setter(Quaternion.Euler(v)),
                endValue,
                duration,
                (a, b, f) => new Vector3(
                    a.x + Mathf.DeltaAngle(a.x, b.x) * f,
                    a.y + Mathf.DeltaAngle(a.y, b.y) * f,
                    a.z + Mathf.DeltaAngle(a.z, b.z) * f)));
        }

        /// <summary>
        /// Tweens only the alpha of a Color to <paramref name="endValue"/>, keeping its current red, green and blue.
        /// </summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return To(
                () => getter().a,
                a =>
                {
                    Color c = getter();
                    c.a = a;
                    setter(c);
                },
                endValue,
                duration);
        }

        /// <summary>
        /// Creates an empty sequence that starts playing on the next update.
        /// </summary>
        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        /// <summary>
        /// Kills the tweens whose target or id is <paramref name="targetOrId"/>; returns how many.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return targetOrId == null ? 0 : TweenManager.KillTarget(targetOrId, complete);
        }

        /// <summary>
        /// Tweens a value with a custom interpolation (shakes and punches).
        /// </summary>
        internal static Tweener To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
        {
            return Add(new TweenerCore<T>(getter, setter, endValue, duration, interpolate));
        }

        private static Color LerpColor(Color a, Color b, float f)
        {
            return new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f, a.a + (b.a - a.a) * f);
        }

        private static T Add<T>(T tween)
            where T : Tween
        {
            TweenManager.Add(tween);
            return tween;
        }
    }
}
