// Stand-in for the Unity engine's Animator: plays the states of its controller by name or hash, the
// playing state's time running with the game time; parameters are held. Nothing is drawn.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Plays the states of a <see cref="RuntimeAnimatorController"/>.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private RuntimeAnimatorController controller;
        private RuntimeAnimatorController.State current;
        private float startNormalizedTime;
        private float startTime;
        private float updatedTime;

        /// <summary>
        /// Controller whose states are played; setting it stops the playing state.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get
            {
                return this.controller;
            }

            set
            {
                this.controller = value;
                this.current = null;
            }
        }

        /// <summary>
        /// Hash of a state name, as the hash-taking calls expect.
        /// </summary>
        public static int StringToHash(string name)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(name);
            return (int)Crc32.Compute(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Whether the controller has the state (by name hash or full path hash).
        /// </summary>
        public bool HasState(int layerIndex, int stateID)
        {
            return this.controller != null && this.controller.FindState(stateID) != null;
        }

        /// <summary>
        /// Plays the state from the normalized time; without a time, a state already playing goes on
        /// and another starts at 0.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            this.Play(Animator.StringToHash(stateName), layer, normalizedTime);
        }

        /// <summary>
        /// Plays the state with the hash from the normalized time; without a time, a state already
        /// playing goes on and another starts at 0.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            RuntimeAnimatorController.State state = this.controller != null ? this.controller.FindState(stateNameHash) : null;
            if (state == null)
            {
                Debug.LogWarning("Animator.Play: state could not be found");
                return;
            }

            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (state == this.current)
                {
                    return;
                }

                normalizedTime = 0f;
            }

            this.current = state;
            this.startNormalizedTime = normalizedTime;
            this.startTime = Time.time;
            this.updatedTime = 0f;
        }

        /// <summary>
        /// Moves the playing state on by the time, besides the game time that moves it.
        /// </summary>
        public void Update(float deltaTime)
        {
            this.updatedTime += deltaTime;
        }

        /// <summary>
        /// Leaves playback of a recording: nothing is recorded here.
        /// </summary>
        public void StopPlayback()
        {
        }

        /// <summary>
        /// Sets a number parameter.
        /// </summary>
        public void SetFloat(string name, float value)
        {
            this.floats[name] = value;
        }

        /// <summary>
        /// Number parameter, 0 when never set.
        /// </summary>
        public float GetFloat(string name)
        {
            float value;
            return this.floats.TryGetValue(name, out value) ? value : 0f;
        }

        /// <summary>
        /// The playing state and how far it has played.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (this.current == null)
            {
                return default(AnimatorStateInfo);
            }

            float elapsed = Time.time - this.startTime + this.updatedTime;
            float normalizedTime = this.startNormalizedTime + (this.current.Length > 0f ? elapsed / this.current.Length : 0f);
            return new AnimatorStateInfo(this.current.FullPathHash, this.current.ShortNameHash, normalizedTime, this.current.Length, this.current.Loop);
        }
    }

    /// <summary>
    /// A state of an <see cref="Animator"/> and how far it has played.
    /// </summary>
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float length, bool loop)
        {
            this.fullPathHash = fullPathHash;
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
            this.length = length;
            this.loop = loop;
        }

        /// <summary>
        /// Hash of "Base Layer." and the state name.
        /// </summary>
        public int fullPathHash { get; }

        /// <summary>
        /// Hash of the state name.
        /// </summary>
        public int shortNameHash { get; }

        /// <summary>
        /// Plays completed: the whole part counts loops, the fraction the progress in the current one.
        /// </summary>
        public float normalizedTime { get; }

        /// <summary>
        /// Length of one play in seconds.
        /// </summary>
        public float length { get; }

        /// <summary>
        /// Whether the state loops.
        /// </summary>
        public bool loop { get; }
    }
}
