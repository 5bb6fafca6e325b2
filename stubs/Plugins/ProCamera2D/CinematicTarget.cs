// Replaces ProCamera2D's CinematicTarget (Com.LuisPedroFonseca.ProCamera2D): one stop of a camera cinematic.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// A transform the cinematic camera looks at, and for how long.
    /// </summary>
    public class CinematicTarget
    {
        /// <summary>The transform looked at.</summary>
        public Transform TargetTransform;

        /// <summary>Seconds to reach the target.</summary>
        public float EaseInDuration;

        /// <summary>Seconds to stay on the target; negative stays until the cinematic is stopped.</summary>
        public float HoldDuration;
    }
}
