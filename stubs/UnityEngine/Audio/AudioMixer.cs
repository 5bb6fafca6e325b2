// Stand-in for the Unity engine's AudioMixer and AudioMixerGroup: the mixer holds its exposed
// parameters; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>
    /// Mixer of the game's sound.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// Sets an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            this.parameters[name] = value;
            return true;
        }

        /// <summary>
        /// Exposed parameter; false when never set.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            return this.parameters.TryGetValue(name, out value);
        }
    }

    /// <summary>
    /// A group of a mixer that sounds go through.
    /// </summary>
    public class AudioMixerGroup : Object
    {
    }
}
