// Replaces DOTween's Ease (DG.Tweening): the easing curves a tween can follow.
namespace DG.Tweening
{
    /// <summary>
    /// Easing curves; <see cref="Core.Easing.EaseManager"/> evaluates them.
    /// </summary>
    public enum Ease
    {
        /// <summary>No ease chosen; evaluates as the default OutQuad.</summary>
        Unset,
        /// <summary>Constant speed.</summary>
        Linear,
        /// <summary>Sine, accelerating.</summary>
        InSine,
        /// <summary>Sine, decelerating.</summary>
        OutSine,
        /// <summary>Sine, accelerating then decelerating.</summary>
        InOutSine,
        /// <summary>Quadratic, accelerating.</summary>
        InQuad,
        /// <summary>Quadratic, decelerating.</summary>
        OutQuad,
        /// <summary>Quadratic, accelerating then decelerating.</summary>
        InOutQuad,
        /// <summary>Cubic, accelerating.</summary>
        InCubic,
        /// <summary>Cubic, decelerating.</summary>
        OutCubic,
        /// <summary>Cubic, accelerating then decelerating.</summary>
        InOutCubic,
        /// <summary>Quartic, accelerating.</summary>
        InQuart,
        /// <summary>Quartic, decelerating.</summary>
        OutQuart,
        /// <summary>Quartic, accelerating then decelerating.</summary>
        InOutQuart,
        /// <summary>Quintic, accelerating.</summary>
        InQuint,
        /// <summary>Quintic, decelerating.</summary>
        OutQuint,
        /// <summary>Quintic, accelerating then decelerating.</summary>
        InOutQuint,
        /// <summary>Exponential, accelerating.</summary>
        InExpo,
        /// <summary>Exponential, decelerating.</summary>
        OutExpo,
        /// <summary>Exponential, accelerating then decelerating.</summary>
        InOutExpo,
        /// <summary>Circular, accelerating.</summary>
        InCirc,
        /// <summary>Circular, decelerating.</summary>
        OutCirc,
        /// <summary>Circular, accelerating then decelerating.</summary>
        InOutCirc,
        /// <summary>Elastic wobble at the start.</summary>
        InElastic,
        /// <summary>Elastic wobble at the end.</summary>
        OutElastic,
        /// <summary>Elastic wobble at both ends.</summary>
        InOutElastic,
        /// <summary>Pulls back before moving.</summary>
        InBack,
        /// <summary>Overshoots the end, then settles.</summary>
        OutBack,
        /// <summary>Pulls back at the start and overshoots at the end.</summary>
        InOutBack,
        /// <summary>Bounces at the start.</summary>
        InBounce,
        /// <summary>Bounces at the end.</summary>
        OutBounce,
        /// <summary>Bounces at both ends.</summary>
        InOutBounce,
    }
}
