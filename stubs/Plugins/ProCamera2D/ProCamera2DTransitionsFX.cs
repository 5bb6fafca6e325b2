// Replaces ProCamera2D's ProCamera2DTransitionsFX (Com.LuisPedroFonseca.ProCamera2D): screen transitions, timed but not drawn.
using System;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Screen fade in (enter) and out (exit). Nothing is drawn; an exit calls <see cref="OnTransitionExitEnded"/>
    /// once its duration has passed in unscaled time, never before the next frame.
    /// </summary>
    public class ProCamera2DTransitionsFX : MonoBehaviour
    {
        /// <summary>Seconds an enter transition lasts.</summary>
        public float DurationEnter = 0.5f;

        /// <summary>Seconds an exit transition lasts.</summary>
        public float DurationExit = 0.5f;

        /// <summary>Called when an exit transition ends.</summary>
        public Action OnTransitionExitEnded;

        private static ProCamera2DTransitionsFX instance;

        private bool running;
        private bool exiting;
        private float elapsed;
        private int startFrame;

        /// <summary>
        /// The transitions component in the scene, or null.
        /// </summary>
        public static ProCamera2DTransitionsFX Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ProCamera2DTransitionsFX>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Starts revealing the screen.
        /// </summary>
        public void TransitionEnter()
        {
            this.Begin(false);
        }

        /// <summary>
        /// Starts covering the screen.
        /// </summary>
        public void TransitionExit()
        {
            this.Begin(true);
        }

        /// <summary>
        /// Cancels the running transition without calling its end callback.
        /// </summary>
        public void Clear()
        {
            this.running = false;
        }

        private void Begin(bool exit)
        {
            this.running = true;
            this.exiting = exit;
            this.elapsed = 0f;
            this.startFrame = Time.frameCount;
        }

        private void Update()
        {
            if (!this.running || Time.frameCount <= this.startFrame)
            {
                return;
            }

            this.elapsed += Time.unscaledDeltaTime;
            if (this.elapsed >= (this.exiting ? this.DurationExit : this.DurationEnter))
            {
                this.running = false;
                if (this.exiting)
                {
                    this.OnTransitionExitEnded?.Invoke();
                }
            }
        }
    }
}
