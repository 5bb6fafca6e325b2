// Stand-in for the Unity engine's AudioClip: a sound of a length, with no samples kept.
namespace UnityEngine
{
    /// <summary>
    /// A sound asset.
    /// </summary>
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        /// <summary>
        /// Length in samples per channel.
        /// </summary>
        public int samples { get; private set; }

        /// <summary>
        /// Samples per second.
        /// </summary>
        public int frequency { get; private set; }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length
        {
            get { return this.frequency > 0 ? (float)this.samples / this.frequency : 0f; }
        }

        /// <summary>
        /// Makes a clip of the length in samples at the frequency.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }
}
