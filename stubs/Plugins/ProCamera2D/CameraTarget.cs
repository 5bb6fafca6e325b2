// Replaces ProCamera2D's CameraTarget (Com.LuisPedroFonseca.ProCamera2D): one transform the camera follows.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// A followed transform and how strongly it pulls the camera on each axis.
    /// </summary>
    public class CameraTarget
    {
        /// <summary>The followed transform.</summary>
        public Transform TargetTransform;

        /// <summary>Weight of the target on the x axis.</summary>
        public float TargetInfluenceH = 1f;

        /// <summary>Weight of the target on the y axis.</summary>
        public float TargetInfluenceV = 1f;

        /// <summary>
        /// Sets the weight on both axes (reads the horizontal one).
        /// </summary>
        public float TargetInfluence
        {
            get
            {
                return this.TargetInfluenceH;
            }

            set
            {
                this.TargetInfluenceH = value;
                this.TargetInfluenceV = value;
            }
        }
    }
}
