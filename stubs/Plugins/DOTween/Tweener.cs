// Replaces DOTween's Tweener (DG.Tweening): a tween that animates one value from its start to an end value.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween animating one value through a getter and a setter.
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
            this.easeType = DOTween.defaultEaseType;
        }

        internal override void ResetForLoop()
        {
            base.ResetForLoop();
            if (this.started && this.active)
            {
                this.Apply(this.EasedFraction(0, 0f));
            }
        }

        internal override void Render(int loop, float loopPosition)
        {
            float fraction = this.EasedFraction(loop, loopPosition);
            if (this.loopType == LoopType.Incremental)
            {
                fraction += loop;
            }

            this.Apply(fraction);
        }

        /// <summary>
        /// Sets the value at <paramref name="fraction"/> of the way from start to end (0 start, 1 end).
        /// </summary>
        internal abstract void Apply(float fraction);
    }

    /// <summary>
    /// The tweener for values of type <typeparamref name="T"/>; the start value is read when the tween starts
    /// (after its delay). A getter or setter that throws kills the tween with a warning.
    /// </summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly T endValue;
        private readonly Func<T, T, float, T> interpolate;
        private T startValue;

        /// <param name="interpolate">Value at a fraction between a start and an end (fractions may leave 0..1).</param>
        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> interpolate)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.interpolate = interpolate;
        }

        internal override bool Startup()
        {
            try
            {
                this.startValue = this.getter();
                return true;
            }
            catch (Exception e)
            {
                this.Fail(e);
                return false;
            }
        }

        internal override void Apply(float fraction)
        {
            try
            {
                this.setter(this.interpolate(this.startValue, this.endValue, fraction));
            }
            catch (Exception e)
            {
                this.Fail(e);
            }
        }

        private void Fail(Exception e)
        {
            Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e.Message);
            this.Kill();
        }
    }
}
