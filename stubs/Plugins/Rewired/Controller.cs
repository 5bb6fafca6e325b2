// Replaces Rewired's Controller (Rewired): an input device with buttons.
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>
    /// An input device. Its buttons, by element index, are pressed by the host or a test with
    /// <see cref="SetButton"/>; nothing is pressed by default.
    /// </summary>
    public abstract class Controller
    {
        private readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();

        internal Controller(int id, ControllerType type, string hardwareName)
        {
            this.id = id;
            this.type = type;
            this.hardwareName = hardwareName;
        }

        /// <summary>Id of the device among those of its type.</summary>
        public int id { get; }

        /// <summary>The kind of device.</summary>
        public ControllerType type { get; }

        /// <summary>The device's product name.</summary>
        public string hardwareName { get; }

        /// <summary>Unscaled time of the latest press on this device, or -1.</summary>
        internal float LastActiveTime { get; set; } = -1f;

        /// <summary>
        /// True on the frame button <paramref name="index"/> went down.
        /// </summary>
        public bool GetButtonDown(int index)
        {
            return this.buttons.TryGetValue(index, out ButtonState state) && state.Down;
        }

        /// <summary>
        /// True on a frame in which any button went down.
        /// </summary>
        public bool GetAnyButtonDown()
        {
            bool any = false;
            foreach (ButtonState state in this.buttons.Values)
            {
                any |= state.Down;
            }

            return any;
        }

        /// <summary>
        /// Host/test input: presses or releases button <paramref name="index"/>.
        /// </summary>
        public void SetButton(int index, bool pressed)
        {
            if (!this.buttons.TryGetValue(index, out ButtonState state))
            {
                state = new ButtonState();
                this.buttons.Add(index, state);
            }

            state.Set(pressed);
            if (pressed)
            {
                this.LastActiveTime = state.LastPressTime;
            }
        }
    }
}
