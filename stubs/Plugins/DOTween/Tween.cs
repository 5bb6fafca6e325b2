// Replaces DOTween's Tween (DG.Tweening): the timing, loops, callbacks and life cycle shared by tweeners and sequences.
using System.Collections;

namespace DG.Tweening
{
    /// <summary>
    /// Something that plays over time: a <see cref="Tweener"/> or a <see cref="Sequence"/>. Top-level tweens
    /// advance every frame from the hidden runner; tweens inside a sequence are driven by it.
    /// </summary>
    public abstract class Tween
    {
        /// <summary>
        /// Called once when the tween reaches its end (never for infinite loops).
        /// </summary>
        public TweenCallback onComplete;

        internal TweenCallback onKill;
        internal TweenCallback onStart;
        internal Ease easeType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool isIndependentUpdate;
        internal object target;
        internal object id;
        internal Sequence sequenceParent;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool started;
        internal bool completed;

        /// <summary>Time since the tween began, delay included.</summary>
        internal float position;

        /// <summary>Length of one loop, without the delay.</summary>
        internal float duration;

        /// <summary>
        /// Length of the whole tween with its delay; an infinite loop counts as one loop.
        /// </summary>
        internal float FullDuration => this.delay + (this.loops < 0 ? this.duration : this.duration * this.loops);

        /// <summary>
        /// Kills the tween, first sending it to its end when <paramref name="complete"/> is true. Calls OnKill.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (!this.active)
            {
                return;
            }

            if (complete)
            {
                this.Complete();
                if (!this.active)
                {
                    return;
                }
            }

            this.active = false;
            TweenManager.Remove(this);
            this.OnKilled();
            this.onKill?.Invoke();
        }

        /// <summary>
        /// Sends the tween to its end, calling OnComplete (and killing it). No effect on infinite loops. A sequence's
        /// callbacks on the way are always run, whatever <paramref name="withCallbacks"/> says.
        /// </summary>
        public void Complete(bool withCallbacks = false)
        {
            if (!this.active || this.loops < 0 || this.sequenceParent != null)
            {
                return;
            }

            this.GoTo(this.FullDuration);
        }

        /// <summary>
        /// Stops the tween from advancing until <see cref="Play"/>.
        /// </summary>
        public void Pause()
        {
            this.isPlaying = false;
        }

        /// <summary>
        /// Lets a paused tween advance again.
        /// </summary>
        public void Play()
        {
            this.isPlaying = true;
        }

        /// <summary>
        /// True until the tween is killed.
        /// </summary>
        public bool IsActive() => this.active;

        /// <summary>
        /// True while the tween is alive, not paused and not complete.
        /// </summary>
        public bool IsPlaying() => this.active && this.isPlaying && !this.completed;

        /// <summary>
        /// True once the tween reached its end.
        /// </summary>
        public bool IsComplete() => this.completed;

        /// <summary>
        /// A coroutine step that waits until the tween completes or is killed.
        /// </summary>
        public IEnumerator WaitForCompletion()
        {
            while (this.active && !this.completed)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Moves the tween to <paramref name="time"/> seconds after its beginning (delay included), starting it,
        /// rendering it and completing it as that time requires.
        /// </summary>
        internal void GoTo(float time)
        {
            this.position = time;
            if (!this.active || time < this.delay)
            {
                return;
            }

            if (this.IsTargetDestroyed())
            {
                this.Kill();
                return;
            }

            if (!this.started)
            {
                this.started = true;
                if (!this.Startup())
                {
                    return;
                }

                this.onStart?.Invoke();
                if (!this.active)
                {
                    return;
                }
            }

            float t = time - this.delay;
            int loop;
            float loopPosition;
            bool done = this.loops >= 0 && t >= this.duration * this.loops;
            if (done)
            {
                loop = this.loops - 1;
                loopPosition = this.duration;
            }
            else if (this.duration > 0f)
            {
                loop = (int)(t / this.duration);
                loopPosition = t - loop * this.duration;
            }
            else
            {
                loop = 0;
                loopPosition = 0f;
            }

            this.Render(loop, loopPosition);
            if (done && !this.completed && this.active)
            {
                this.completed = true;
                this.onComplete?.Invoke();
                if (this.sequenceParent == null)
                {
                    this.Kill();
                }
            }
        }

        /// <summary>
        /// Position within one loop after Yoyo reversal and easing.
        /// </summary>
        internal float EasedFraction(int loop, float loopPosition)
        {
            if (this.loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                loopPosition = this.duration - loopPosition;
            }

            return this.duration > 0f
                ? Core.Easing.EaseManager.Evaluate(this.easeType, null, loopPosition, this.duration, this.easeOvershootOrAmplitude, this.easePeriod)
                : 1f;
        }

        /// <summary>
        /// Clears the played state so a restarting sequence can play this child again.
        /// </summary>
        internal virtual void ResetForLoop()
        {
            this.completed = false;
        }

        /// <summary>
        /// Runs when the tween first passes its delay; false if it cannot start (it is then killed).
        /// </summary>
        internal abstract bool Startup();

        /// <summary>
        /// Shows the state at <paramref name="loopPosition"/> seconds into loop <paramref name="loop"/>.
        /// </summary>
        internal abstract void Render(int loop, float loopPosition);

        /// <summary>
        /// Runs when the tween is killed, before OnKill.
        /// </summary>
        internal virtual void OnKilled()
        {
        }

        private bool IsTargetDestroyed()
        {
            return this.target is UnityEngine.Object o && o == null;
        }
    }
}
