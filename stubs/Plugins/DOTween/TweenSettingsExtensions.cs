// Replaces DOTween's TweenSettingsExtensions (DG.Tweening): the chainable settings and callbacks of a tween.
namespace DG.Tweening
{
    /// <summary>
    /// Chainable settings; each returns the tween it was called on.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Sets the easing curve.
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease)
            where T : Tween
        {
            t.easeType = ease;
            return t;
        }

        /// <summary>
        /// Sets the easing curve and its overshoot (Back) or amplitude (Elastic).
        /// </summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot)
            where T : Tween
        {
            t.easeType = ease;
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        /// <summary>
        /// Sets the number of loops (-1 loops forever).
        /// </summary>
        public static T SetLoops<T>(this T t, int loops)
            where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        /// <summary>
        /// Sets the number of loops (-1 loops forever) and how each loop starts.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType)
            where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        /// <summary>
        /// Waits <paramref name="delay"/> seconds before starting.
        /// </summary>
        public static T SetDelay<T>(this T t, float delay)
            where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>
        /// Advances by unscaled time (ignoring Time.timeScale) when <paramref name="isIndependentUpdate"/> is true.
        /// </summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate)
            where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>
        /// Sets the callback run when the tween completes.
        /// </summary>
        public static T OnComplete<T>(this T t, TweenCallback action)
            where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>
        /// Sets the callback run when the tween is killed (including after it completes).
        /// </summary>
        public static T OnKill<T>(this T t, TweenCallback action)
            where T : Tween
        {
            t.onKill = action;
            return t;
        }

        /// <summary>
        /// Sets the callback run when the tween starts, after its delay.
        /// </summary>
        public static T OnStart<T>(this T t, TweenCallback action)
            where T : Tween
        {
            t.onStart = action;
            return t;
        }

        /// <summary>
        /// Sets the object whose destruction stops the tween, and that DOKill and DOTween.Kill find it by.
        /// </summary>
        public static T SetTarget<T>(this T t, object target)
            where T : Tween
        {
            t.target = target;
            return t;
        }

        /// <summary>
        /// Sets an id that DOTween.Kill finds the tween by.
        /// </summary>
        public static T SetId<T>(this T t, object id)
            where T : Tween
        {
            t.id = id;
            return t;
        }
    }
}
