// Stand-in for the Unity engine's LayerMask: a bit mask of the 32 physics layers.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A set of layers, one bit a layer.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private int mask;

        /// <summary>The bits of the mask.</summary>
        public int value
        {
            get => this.mask;
            set => this.mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { mask = intVal };
    }
}
