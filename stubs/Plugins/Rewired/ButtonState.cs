// Part of the replacement of Rewired: the state of one button, as set by the host or a test.
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A button that the host or a test presses and releases. A change is reported as a press or release on the
    /// first frame that reads it, if that is the frame of the change or the one after (so it works whether the
    /// host sets it before a frame runs or during one); later frames see only the held state.
    /// </summary>
    internal sealed class ButtonState
    {
        private bool pressed;
        private bool changePending;
        private int changeSetFrame;
        private int changeFrame = -1;
        private float pressTime;
        private int timedFrame = -1;

        /// <summary>Unscaled time of the last press, or -1.</summary>
        internal float LastPressTime { get; private set; } = -1f;

        internal bool Held => this.pressed;

        internal bool Down => this.pressed && this.ChangedThisFrame();

        internal bool Up => !this.pressed && this.ChangedThisFrame();

        internal void Set(bool value)
        {
            if (value == this.pressed)
            {
                return;
            }

            this.pressed = value;
            this.changePending = true;
            this.changeSetFrame = Time.frameCount;
            if (value)
            {
                this.pressTime = Time.unscaledTime;
                this.LastPressTime = this.pressTime;
                this.timedFrame = -1;
            }
        }

        /// <summary>
        /// True on the one frame in which the button has been held for <paramref name="seconds"/>.
        /// </summary>
        internal bool TimedPressDown(float seconds)
        {
            if (!this.pressed || Time.unscaledTime - this.pressTime < seconds)
            {
                return false;
            }

            if (this.timedFrame == -1)
            {
                this.timedFrame = Time.frameCount;
            }

            return this.timedFrame == Time.frameCount;
        }

        private bool ChangedThisFrame()
        {
            if (this.changePending)
            {
                this.changePending = false;
                if (Time.frameCount <= this.changeSetFrame + 1)
                {
                    this.changeFrame = Time.frameCount;
                }
            }

            return this.changeFrame == Time.frameCount;
        }
    }
}
