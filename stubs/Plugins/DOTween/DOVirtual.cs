// Replaces DOTween's DOVirtual (DG.Tweening): tweens that drive no property, only callbacks.
namespace DG.Tweening
{
    /// <summary>
    /// Virtual tweens.
    /// </summary>
    public static class DOVirtual
    {
        /// <summary>
        /// Calls <paramref name="callback"/> after <paramref name="delay"/> seconds, of unscaled time when
        /// <paramref name="ignoreTimeScale"/> is true.
        /// </summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
        }
    }
}
