// Stand-in for the Unity engine's Time: frame and fixed-step times, advanced by the frame loop.
namespace UnityEngine
{
    /// <summary>
    /// The times of the current frame; the frame loop advances them by <see cref="EngineLoop.FrameDeltaTime"/> a frame.
    /// </summary>
    public static class Time
    {
        /// <summary>Tolerance when comparing accumulated times.</summary>
        internal const double Epsilon = 1e-6;

        private const float DefaultFixedDeltaTime = 0.02f;

        private static double frameDelta;

        private static double unscaledFrameDelta;

        private static double fixedTime;

        private static double levelLoadTime;

        private static bool inFixedStep;

        /// <summary>The scaled length of the current frame (of the fixed step inside FixedUpdate).</summary>
        public static float deltaTime
        {
            get { return Time.inFixedStep ? Time.fixedDeltaTime : (float)Time.frameDelta; }
        }

        /// <summary>The unscaled length of the current frame.</summary>
        public static float unscaledDeltaTime
        {
            get { return (float)Time.unscaledFrameDelta; }
        }

        /// <summary>The length of a fixed step (0.02 s by default).</summary>
        public static float fixedDeltaTime { get; set; } = Time.DefaultFixedDeltaTime;

        /// <summary>The scaled time since the start (the fixed time inside FixedUpdate).</summary>
        public static float time
        {
            get { return (float)(Time.inFixedStep ? Time.fixedTime : Time.TimeValue); }
        }

        /// <summary>The unscaled time since the start.</summary>
        public static float unscaledTime
        {
            get { return (float)Time.UnscaledTimeValue; }
        }

        /// <summary>The scaled time since the last scene loaded in single mode.</summary>
        public static float timeSinceLevelLoad
        {
            get { return (float)(Time.TimeValue - Time.levelLoadTime); }
        }

        /// <summary>The rate at which scaled time passes (1 by default, 0 pauses).</summary>
        public static float timeScale { get; set; } = 1f;

        /// <summary>The number of frames run so far.</summary>
        public static int frameCount { get; private set; }

        internal static double TimeValue { get; private set; }

        internal static double UnscaledTimeValue { get; private set; }

        internal static void BeginFrame(float unscaledDelta)
        {
            Time.frameCount++;
            Time.unscaledFrameDelta = unscaledDelta;
            Time.frameDelta = unscaledDelta * Time.timeScale;
            Time.UnscaledTimeValue += unscaledDelta;
            Time.TimeValue += Time.frameDelta;
        }

        /// <summary>Starts the next fixed step if one is due by the frame's time.</summary>
        internal static bool BeginFixedStep()
        {
            if (Time.fixedDeltaTime <= 0f || Time.fixedTime + Time.fixedDeltaTime > Time.TimeValue + Time.Epsilon)
            {
                return false;
            }

            Time.fixedTime += Time.fixedDeltaTime;
            Time.inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            Time.inFixedStep = false;
        }

        internal static void MarkLevelLoaded()
        {
            Time.levelLoadTime = Time.TimeValue;
        }

        internal static void ResetTime()
        {
            Time.frameCount = 0;
            Time.frameDelta = 0d;
            Time.unscaledFrameDelta = 0d;
            Time.TimeValue = 0d;
            Time.UnscaledTimeValue = 0d;
            Time.fixedTime = 0d;
            Time.levelLoadTime = 0d;
            Time.inFixedStep = false;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = Time.DefaultFixedDeltaTime;
        }
    }
}
