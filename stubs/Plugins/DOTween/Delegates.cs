// Replaces DOTween's delegate types (DG.Tweening, DG.Tweening.Core): callbacks, custom eases, getters and setters.
namespace DG.Tweening
{
    /// <summary>
    /// A tween callback (OnComplete, OnKill, sequence callbacks...).
    /// </summary>
    public delegate void TweenCallback();

    /// <summary>
    /// A custom easing function: returns the eased fraction for a time within a duration.
    /// </summary>
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);
}

namespace DG.Tweening.Core
{
    /// <summary>
    /// Reads the current value a tween animates.
    /// </summary>
    public delegate T DOGetter<out T>();

    /// <summary>
    /// Writes a new value of the animated property.
    /// </summary>
    public delegate void DOSetter<in T>(T pNewValue);
}
