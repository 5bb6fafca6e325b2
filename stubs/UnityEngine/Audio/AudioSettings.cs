// Stand-in for the Unity engine's AudioSettings: the audio clock follows the unscaled game time.
namespace UnityEngine
{
    /// <summary>
    /// Audio system settings.
    /// </summary>
    public static class AudioSettings
    {
        /// <summary>
        /// Audio clock in seconds.
        /// </summary>
        public static double dspTime
        {
            get { return Time.unscaledTime; }
        }
    }
}
