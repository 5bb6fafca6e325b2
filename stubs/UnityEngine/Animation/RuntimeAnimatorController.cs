// Stand-in for the Unity engine's RuntimeAnimatorController: the states an Animator can play. Without
// controller assets, the host or a test adds the states with AddState.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The states an <see cref="Animator"/> can play.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        private readonly Dictionary<int, State> states = new Dictionary<int, State>();

        /// <summary>
        /// Adds a state of the base layer (stand-in only: the engine builds states in its editor).
        /// </summary>
        public void AddState(string name, float length, bool loop)
        {
            State state = new State
            {
                ShortNameHash = Animator.StringToHash(name),
                FullPathHash = Animator.StringToHash("Base Layer." + name),
                Length = length,
                Loop = loop,
            };
            this.states[state.ShortNameHash] = state;
            this.states[state.FullPathHash] = state;
        }

        internal State FindState(int hash)
        {
            State state;
            return this.states.TryGetValue(hash, out state) ? state : null;
        }

        internal sealed class State
        {
            public int ShortNameHash;
            public int FullPathHash;
            public float Length;
            public bool Loop;
        }
    }
}
