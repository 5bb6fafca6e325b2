// Stand-in for the Unity engine's legacy Input: nothing is pressed unless the host or a test sets a key
// or the mouse through SetKey and SetMousePosition. A change is seen from the next frame on, and
// GetKeyDown/GetKeyUp are true during that frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keyboard and mouse state.
    /// </summary>
    public static class Input
    {
        private static readonly Dictionary<KeyCode, KeyState> Keys = new Dictionary<KeyCode, KeyState>();

        /// <summary>
        /// Mouse position in screen pixels.
        /// </summary>
        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Presses or releases the key (or mouse button, as KeyCode.Mouse0 and on) from the next frame
        /// on (stand-in only: the host or a test stands for the keyboard).
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            KeyState state;
            Input.Keys.TryGetValue(key, out state);
            bool now = state.IsDown(Time.frameCount);
            if (now == down && state.Down == down)
            {
                return;
            }

            Input.Keys[key] = new KeyState { WasDown = now, Down = down, ChangeFrame = Time.frameCount + 1 };
        }

        /// <summary>
        /// Moves the mouse (stand-in only: the host or a test stands for the mouse).
        /// </summary>
        public static void SetMousePosition(Vector3 position)
        {
            Input.mousePosition = position;
        }

        /// <summary>
        /// Releases every key and mouse button at once.
        /// </summary>
        public static void ResetInputAxes()
        {
            Input.Keys.Clear();
        }

        /// <summary>
        /// Whether the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            KeyState state;
            return Input.Keys.TryGetValue(key, out state) && state.IsDown(Time.frameCount);
        }

        /// <summary>
        /// Whether the key went down this frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key)
        {
            KeyState state;
            return Input.Keys.TryGetValue(key, out state) && state.Down && !state.WasDown && state.ChangeFrame == Time.frameCount;
        }

        /// <summary>
        /// Whether the key went up this frame.
        /// </summary>
        public static bool GetKeyUp(KeyCode key)
        {
            KeyState state;
            return Input.Keys.TryGetValue(key, out state) && !state.Down && state.WasDown && state.ChangeFrame == Time.frameCount;
        }

        /// <summary>
        /// Whether the mouse button (0 left, 1 right, 2 middle) went down this frame.
        /// </summary>
        public static bool GetMouseButtonDown(int button)
        {
            return Input.GetKeyDown(KeyCode.Mouse0 + button);
        }

        private struct KeyState
        {
            public bool WasDown;
            public bool Down;
            public int ChangeFrame;

            public bool IsDown(int frame)
            {
                return frame >= this.ChangeFrame ? this.Down : this.WasDown;
            }
        }
    }
}
