// Stand-in for the post-processing stack's PostProcessingProfile and the effect models the scripts
// change: they hold their settings; nothing is drawn.
using System;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Settings of the post-processing effects.
    /// </summary>
    public class PostProcessingProfile : ScriptableObject
    {
        /// <summary>
        /// Bloom.
        /// </summary>
        public BloomModel bloom = new BloomModel();

        /// <summary>
        /// Colour grading.
        /// </summary>
        public ColorGradingModel colorGrading = new ColorGradingModel();

        /// <summary>
        /// Motion blur.
        /// </summary>
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    /// <summary>
    /// Base of the effect models.
    /// </summary>
    [Serializable]
    public abstract class PostProcessingModel
    {
        /// <summary>
        /// Whether the effect applies.
        /// </summary>
        public bool enabled { get; set; }
    }

    /// <summary>
    /// Bloom effect.
    /// </summary>
    [Serializable]
    public class BloomModel : PostProcessingModel
    {
        /// <summary>
        /// The bloom settings (a copy: changes apply once set back).
        /// </summary>
        public Settings settings { get; set; } = new Settings
        {
            bloom = new BloomSettings { intensity = 0.5f, threshold = 1.1f, softKnee = 0.5f, radius = 4f },
        };

        /// <summary>
        /// Settings of the bloom effect.
        /// </summary>
        [Serializable]
        public struct Settings
        {
            /// <summary>
            /// The bloom itself.
            /// </summary>
            public BloomSettings bloom;
        }

        /// <summary>
        /// Strength and reach of the bloom.
        /// </summary>
        [Serializable]
        public struct BloomSettings
        {
            /// <summary>
            /// Strength.
            /// </summary>
            public float intensity;

            /// <summary>
            /// Brightness from which pixels bloom.
            /// </summary>
            public float threshold;

            /// <summary>
            /// Softness of the threshold.
            /// </summary>
            public float softKnee;

            /// <summary>
            /// Spread.
            /// </summary>
            public float radius;
        }
    }

    /// <summary>
    /// Colour grading effect.
    /// </summary>
    [Serializable]
    public class ColorGradingModel : PostProcessingModel
    {
        /// <summary>
        /// The colour grading settings (a copy: changes apply once set back).
        /// </summary>
        public Settings settings { get; set; } = new Settings
        {
            curves = new CurvesSettings
            {
                master = new ColorGradingCurve(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f))),
            },
        };

        /// <summary>
        /// Settings of the colour grading effect.
        /// </summary>
        [Serializable]
        public struct Settings
        {
            /// <summary>
            /// The grading curves.
            /// </summary>
            public CurvesSettings curves;
        }

        /// <summary>
        /// The grading curves.
        /// </summary>
        [Serializable]
        public struct CurvesSettings
        {
            /// <summary>
            /// Curve applied to every channel.
            /// </summary>
            public ColorGradingCurve master;
        }
    }

    /// <summary>
    /// A colour grading curve.
    /// </summary>
    [Serializable]
    public sealed class ColorGradingCurve
    {
        /// <summary>
        /// The curve.
        /// </summary>
        public AnimationCurve curve;

        /// <summary>
        /// Makes a grading curve of the curve.
        /// </summary>
        public ColorGradingCurve(AnimationCurve curve)
        {
            this.curve = curve;
        }
    }

    /// <summary>
    /// Motion blur effect.
    /// </summary>
    [Serializable]
    public class MotionBlurModel : PostProcessingModel
    {
    }
}
