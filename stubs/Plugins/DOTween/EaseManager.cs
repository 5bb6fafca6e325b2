// Replaces DOTween's EaseManager (DG.Tweening.Core.Easing): evaluates the easing curves.
using System;

namespace DG.Tweening.Core.Easing
{
    /// <summary>
    /// Evaluates easing curves.
    /// </summary>
    public static class EaseManager
    {
        private const float HalfPi = MathF.PI * 0.5f;
        private const float TwoPi = MathF.PI * 2f;

        /// <summary>
        /// Returns the eased fraction (0 at the start, 1 at the end; Back and Elastic leave that range on the way)
        /// for <paramref name="time"/> within <paramref name="duration"/>. A non-null
        /// <paramref name="customEase"/> is used instead of <paramref name="easeType"/>.
        /// </summary>
        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (customEase != null)
            {
                return customEase(time, duration, overshootOrAmplitude, period);
            }

            float t = duration > 0f ? Math.Clamp(time / duration, 0f, 1f) : 1f;
            switch (easeType)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - MathF.Cos(t * HalfPi);
                case Ease.OutSine:
                    return MathF.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return 0.5f * (1f - MathF.Cos(t * MathF.PI));
                case Ease.InQuad:
                    return In(t, 2);
                case Ease.Unset:
                case Ease.OutQuad:
                    return Out(t, 2);
                case Ease.InOutQuad:
                    return InOut(t, 2);
                case Ease.InCubic:
                    return In(t, 3);
                case Ease.OutCubic:
                    return Out(t, 3);
                case Ease.InOutCubic:
                    return InOut(t, 3);
                case Ease.InQuart:
                    return In(t, 4);
                case Ease.OutQuart:
                    return Out(t, 4);
                case Ease.InOutQuart:
                    return InOut(t, 4);
                case Ease.InQuint:
                    return In(t, 5);
                case Ease.OutQuint:
                    return Out(t, 5);
                case Ease.InOutQuint:
                    return InOut(t, 5);
                case Ease.InExpo:
                    return t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f || t >= 1f)
                    {
                        return t;
                    }

                    return t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f) : 1f - 0.5f * MathF.Pow(2f, 10f - 20f * t);
                case Ease.InCirc:
                    return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc:
                    return MathF.Sqrt(1f - (1f - t) * (1f - t));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - MathF.Sqrt(1f - 4f * t * t))
                        : 0.5f * (1f + MathF.Sqrt(1f - (2f - 2f * t) * (2f - 2f * t)));
                case Ease.InBack:
                    return BackIn(t, overshootOrAmplitude);
                case Ease.OutBack:
                    return 1f - BackIn(1f - t, overshootOrAmplitude);
                case Ease.InOutBack:
                    // The overshoot is scaled so each half pulls back as far as a full-length InBack would.
                    float s = overshootOrAmplitude * 1.525f;
                    return t < 0.5f ? 0.5f * BackIn(2f * t, s) : 1f - 0.5f * BackIn(2f - 2f * t, s);
                case Ease.InElastic:
                    return 1f - ElasticOut(1f - t, overshootOrAmplitude, period > 0f ? period : 0.3f);
                case Ease.OutElastic:
                    return ElasticOut(t, overshootOrAmplitude, period > 0f ? period : 0.3f);
                case Ease.InOutElastic:
                    float p = period > 0f ? period : 0.45f;
                    return t < 0.5f
                        ? 0.5f * (1f - ElasticOut(1f - 2f * t, overshootOrAmplitude, p))
                        : 0.5f + 0.5f * ElasticOut(2f * t - 1f, overshootOrAmplitude, p);
                case Ease.InBounce:
                    return 1f - BounceOut(1f - t);
                case Ease.OutBounce:
                    return BounceOut(t);
                case Ease.InOutBounce:
                    return t < 0.5f ? 0.5f * (1f - BounceOut(1f - 2f * t)) : 0.5f + 0.5f * BounceOut(2f * t - 1f);
                default:
                    return t;
            }
        }

        private static float In(float t, int power) => MathF.Pow(t, power);

        private static float Out(float t, int power) => 1f - MathF.Pow(1f - t, power);

        private static float InOut(float t, int power) => t < 0.5f ? 0.5f * MathF.Pow(2f * t, power) : 1f - 0.5f * MathF.Pow(2f - 2f * t, power);

        /// <summary>
        /// A cubic that dips below zero before rising to one; the overshoot sets how far it dips.
        /// </summary>
        private static float BackIn(float t, float overshoot) => t * t * ((overshoot + 1f) * t - overshoot);

        /// <summary>
        /// A sine wave whose swings around one shrink exponentially. The amplitude is at least one, and the phase is
        /// shifted so the curve starts at zero.
        /// </summary>
        private static float ElasticOut(float t, float amplitude, float period)
        {
            if (t <= 0f || t >= 1f)
            {
                return t <= 0f ? 0f : 1f;
            }

            float a = Math.Max(amplitude, 1f);
            float shift = period / TwoPi * MathF.Asin(1f / a);
            return a * MathF.Pow(2f, -10f * t) * MathF.Sin((t - shift) * TwoPi / period) + 1f;
        }

        /// <summary>
        /// Four parabolic arcs of falling height, the first reaching one at t = 1 / 2.75.
        /// </summary>
        private static float BounceOut(float t)
        {
            const float k = 7.5625f;
            if (t < 1f / 2.75f)
            {
                return k * t * t;
            }

            if (t < 2f / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return k * t * t + 0.75f;
            }

            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return k * t * t + 0.9375f;
            }

            t -= 2.625f / 2.75f;
            return k * t * t + 0.984375f;
        }
    }
}
