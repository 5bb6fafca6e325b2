// Stand-in for the Unity engine's yield instructions: what a coroutine may wait for.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base class of the instructions a coroutine yields.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits the given number of seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        /// <summary>Waits <paramref name="seconds"/> seconds (scaled by Time.timeScale).</summary>
        public WaitForSeconds(float seconds)
        {
            this.Seconds = seconds;
        }

        internal float Seconds { get; }
    }

    /// <summary>Waits until the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits until the next FixedUpdate step.</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>Base class of instructions that keep a coroutine waiting while <see cref="keepWaiting"/> is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        /// <summary>True while the coroutine must keep waiting; checked once a frame.</summary>
        public abstract bool keepWaiting { get; }

        /// <summary>Always null: waiting continues on the next frame.</summary>
        public object Current
        {
            get { return null; }
        }

        /// <summary>Returns <see cref="keepWaiting"/>.</summary>
        public bool MoveNext()
        {
            return this.keepWaiting;
        }

        /// <summary>Does nothing.</summary>
        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits the given number of seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float waitTime;

        private double waitUntil = -1d;

        /// <summary>Waits <paramref name="time"/> seconds, ignoring Time.timeScale.</summary>
        public WaitForSecondsRealtime(float time)
        {
            this.waitTime = time;
        }

        /// <inheritdoc/>
        public override bool keepWaiting
        {
            get
            {
                if (this.waitUntil < 0d)
                {
                    this.waitUntil = Time.UnscaledTimeValue + this.waitTime;
                }

                if (Time.UnscaledTimeValue + Time.Epsilon < this.waitUntil)
                {
                    return true;
                }

                this.waitUntil = -1d;
                return false;
            }
        }
    }

    /// <summary>Waits until the predicate is true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        /// <summary>Waits until <paramref name="predicate"/> returns true.</summary>
        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <inheritdoc/>
        public override bool keepWaiting
        {
            get { return !this.predicate(); }
        }
    }

    /// <summary>Waits while the predicate is true.</summary>
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        /// <summary>Waits while <paramref name="predicate"/> returns true.</summary>
        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        /// <inheritdoc/>
        public override bool keepWaiting
        {
            get { return this.predicate(); }
        }
    }
}
