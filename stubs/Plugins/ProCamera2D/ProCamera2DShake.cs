// Replaces ProCamera2D's ProCamera2DShake (Com.LuisPedroFonseca.ProCamera2D): camera shake, kept as state but not drawn.
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Shakes the camera. The view is not moved: the shake given (strength, vibrato and the time left) is kept, and
    /// its time counts down from the next frame until it ends.
    /// </summary>
    public class ProCamera2DShake : MonoBehaviour
    {
        private static ProCamera2DShake instance;

        private Vector2 strength;
        private int vibrato;
        private float timeLeft;
        private int startFrame;

        /// <summary>
        /// The shake component in the scene, or null.
        /// </summary>
        public static ProCamera2DShake Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ProCamera2DShake>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Shakes the camera for <paramref name="duration"/> seconds by up to <paramref name="strength"/> on each axis,
        /// <paramref name="vibrato"/> times a second, in place of the shake playing.
        /// </summary>
        public void Shake(float duration, Vector2 strength, int vibrato = 10)
        {
            this.strength = strength;
            this.vibrato = vibrato;
            this.timeLeft = duration;
            this.startFrame = Time.frameCount;
        }

        private void Update()
        {
            if (this.timeLeft <= 0f || Time.frameCount <= this.startFrame)
            {
                return;
            }

            this.timeLeft -= Time.deltaTime;
            if (this.timeLeft <= 0f)
            {
                this.strength = Vector2.zero;
                this.vibrato = 0;
                this.timeLeft = 0f;
            }
        }
    }
}
