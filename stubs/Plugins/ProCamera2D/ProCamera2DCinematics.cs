// Replaces ProCamera2D's ProCamera2DCinematics (Com.LuisPedroFonseca.ProCamera2D): points the camera at a list of targets in turn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    /// <summary>
    /// Plays through its targets, the camera looking at each for its ease-in plus hold time (a negative hold keeps
    /// it there until <see cref="Stop"/>). <see cref="OnCinematicFinished"/> is invoked on the frame after the last
    /// target ends or after <see cref="Stop"/>. The letterbox and eases are not drawn.
    /// </summary>
    public class ProCamera2DCinematics : MonoBehaviour
    {
        /// <summary>The targets, in playing order.</summary>
        public List<CinematicTarget> CinematicTargets = new List<CinematicTarget>();

        /// <summary>Whether bars are shown while playing (not drawn).</summary>
        public bool UseLetterbox = true;

        /// <summary>Invoked when the cinematic ends.</summary>
        public UnityEvent OnCinematicFinished = new UnityEvent();

        private bool playing;
        private bool finishPending;
        private int targetIndex;
        private float targetTime;

        /// <summary>
        /// Appends a target, looked at for <paramref name="easeInDuration"/> plus <paramref name="holdDuration"/>
        /// seconds.
        /// </summary>
        public void AddCinematicTarget(Transform targetTransform, float easeInDuration = 1f, float holdDuration = 1f)
        {
            this.CinematicTargets.Add(new CinematicTarget
            {
                TargetTransform = targetTransform,
                EaseInDuration = easeInDuration,
                HoldDuration = holdDuration,
            });
        }

        /// <summary>
        /// Starts from the first target.
        /// </summary>
        public void Play()
        {
            this.playing = true;
            this.finishPending = false;
            this.targetIndex = 0;
            this.targetTime = 0f;
            this.Focus();
        }

        /// <summary>
        /// Ends the cinematic; the finished event follows on the next frame.
        /// </summary>
        public void Stop()
        {
            if (this.playing)
            {
                this.playing = false;
                this.finishPending = true;
                this.Focus();
            }
        }

        private void Update()
        {
            if (this.finishPending)
            {
                this.finishPending = false;
                this.OnCinematicFinished.Invoke();
                return;
            }

            if (!this.playing)
            {
                return;
            }

            ProCamera2D camera = this.GetComponent<ProCamera2D>();
            this.targetTime += camera != null && camera.IgnoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            if (this.targetIndex < this.CinematicTargets.Count)
            {
                CinematicTarget target = this.CinematicTargets[this.targetIndex];
                if (target.HoldDuration < 0f || this.targetTime < target.EaseInDuration + target.HoldDuration)
                {
                    return;
                }

                this.targetIndex++;
                this.targetTime = 0f;
            }

            if (this.targetIndex >= this.CinematicTargets.Count)
            {
                this.Stop();
            }
            else
            {
                this.Focus();
            }
        }

        private void Focus()
        {
            ProCamera2D camera = this.GetComponent<ProCamera2D>();
            if (camera != null)
            {
                camera.cinematicFocus = this.playing && this.targetIndex < this.CinematicTargets.Count
                    ? this.CinematicTargets[this.targetIndex].TargetTransform
                    : null;
            }
        }
    }
}
