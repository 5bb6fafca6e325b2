// Replaces Rewired's Player (Rewired): one player's actions and controllers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// A player: actions answer from the state the host or a test sets with <see cref="SetButton"/> and
    /// <see cref="SetAxis"/> (nothing pressed by default). An action registered with a map category reads as
    /// released while that category's maps are disabled.
    /// </summary>
    public class Player
    {
        private readonly Dictionary<int, ButtonState> buttons = new Dictionary<int, ButtonState>();
        private readonly Dictionary<int, float> axes = new Dictionary<int, float>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            this.controllers = new ControllerHelper(this);
        }

        /// <summary>The player id.</summary>
        public int id { get; }

        /// <summary>The player name.</summary>
        public string name { get; }

        /// <summary>The controllers assigned to the player, and their maps.</summary>
        public ControllerHelper controllers { get; }

        /// <summary>
        /// True while the action's button is held.
        /// </summary>
        public bool GetButton(int actionId)
        {
            return this.Button(actionId, out ButtonState state) && state.Held;
        }

        /// <summary>
        /// True on the frame the action's button went down.
        /// </summary>
        public bool GetButtonDown(int actionId)
        {
            return this.Button(actionId, out ButtonState state) && state.Down;
        }

        /// <summary>
        /// True on the frame the action's button has been held for <paramref name="time"/> seconds.
        /// </summary>
        public bool GetButtonTimedPressDown(int actionId, float time)
        {
            return this.Button(actionId, out ButtonState state) && state.TimedPressDown(time);
        }

        /// <summary>
        /// The action's axis value (-1 to 1); a held button of the action counts as 1.
        /// </summary>
        public float GetAxis(int actionId)
        {
            if (!this.controllers.maps.IsActionEnabled(actionId))
            {
                return 0f;
            }

            if (this.axes.TryGetValue(actionId, out float value) && value != 0f)
            {
                return value;
            }

            return this.GetButton(actionId) ? 1f : 0f;
        }

        /// <summary>
        /// Two actions' axis values as a vector.
        /// </summary>
        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId)
        {
            return new Vector2(this.GetAxis(xAxisActionId), this.GetAxis(yAxisActionId));
        }

        /// <summary>
        /// Starts rumble on a motor of the player's gamepads (not simulated).
        /// </summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
        }

        /// <summary>
        /// Stops all rumble (not simulated).
        /// </summary>
        public void StopVibration()
        {
        }

        /// <summary>
        /// Host/test input: presses or releases the action's button; <paramref name="source"/>, if given, becomes
        /// the player's last active controller.
        /// </summary>
        public void SetButton(int actionId, bool pressed, Controller source = null)
        {
            if (!this.buttons.TryGetValue(actionId, out ButtonState state))
            {
                state = new ButtonState();
                this.buttons.Add(actionId, state);
            }

            state.Set(pressed);
            if (pressed && source != null)
            {
                source.LastActiveTime = state.LastPressTime;
            }
        }

        /// <summary>
        /// Host/test input: sets the action's axis value (-1 to 1).
        /// </summary>
        public void SetAxis(int actionId, float value)
        {
            this.axes[actionId] = value;
        }

        private bool Button(int actionId, out ButtonState state)
        {
            return this.buttons.TryGetValue(actionId, out state) && this.controllers.maps.IsActionEnabled(actionId);
        }

        /// <summary>
        /// The controllers a player holds.
        /// </summary>
        public sealed class ControllerHelper
        {
            private readonly Player owner;
            private readonly List<Joystick> joysticks = new List<Joystick>();

            internal ControllerHelper(Player owner)
            {
                this.owner = owner;
                this.Joysticks = new ReadOnlyCollection<Joystick>(this.joysticks);
            }

            /// <summary>Whether the player uses the keyboard.</summary>
            public bool hasKeyboard { get; set; }

            /// <summary>Whether the player uses the mouse.</summary>
            public bool hasMouse { get; set; }

            /// <summary>Number of joysticks the player holds.</summary>
            public int joystickCount => this.joysticks.Count;

            /// <summary>The joysticks the player holds.</summary>
            public IList<Joystick> Joysticks { get; }

            /// <summary>The keyboard.</summary>
            public Keyboard Keyboard => ReInput.controllers.Keyboard;

            /// <summary>The mouse.</summary>
            public Mouse Mouse => ReInput.controllers.Mouse;

            /// <summary>The player's controller maps.</summary>
            public MapHelper maps { get; } = new MapHelper();

            /// <summary>
            /// Gives <paramref name="controller"/> to the player, taking it from the others if
            /// <paramref name="removeFromOtherPlayers"/>.
            /// </summary>
            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (removeFromOtherPlayers)
                {
                    foreach (Player other in ReInput.players.AllPlayers)
                    {
                        if (other != this.owner)
                        {
                            other.controllers.RemoveController(controller);
                        }
                    }
                }

                switch (controller)
                {
                    case Joystick joystick when !this.joysticks.Contains(joystick):
                        this.joysticks.Add(joystick);
                        break;
                    case Keyboard _:
                        this.hasKeyboard = true;
                        break;
                    case Mouse _:
                        this.hasMouse = true;
                        break;
                }
            }

            /// <summary>
            /// Takes <paramref name="controller"/> from the player.
            /// </summary>
            public void RemoveController(Controller controller)
            {
                switch (controller)
                {
                    case Joystick joystick:
                        this.joysticks.Remove(joystick);
                        break;
                    case Keyboard _:
                        this.hasKeyboard = false;
                        break;
                    case Mouse _:
                        this.hasMouse = false;
                        break;
                }
            }

            /// <summary>
            /// The player's controller pressed most recently, or null if none was pressed yet.
            /// </summary>
            public Controller GetLastActiveController()
            {
                Controller last = null;
                foreach (Controller controller in this.Held())
                {
                    if (controller.LastActiveTime >= 0f && (last == null || controller.LastActiveTime >= last.LastActiveTime))
                    {
                        last = controller;
                    }
                }

                return last;
            }

            /// <summary>
            /// Whether the player holds <paramref name="controller"/>.
            /// </summary>
            internal bool Holds(Controller controller)
            {
                return controller is Joystick joystick ? this.joysticks.Contains(joystick)
                    : controller is Keyboard ? this.hasKeyboard
                    : this.hasMouse;
            }

            private IEnumerable<Controller> Held()
            {
                if (this.hasKeyboard)
                {
                    yield return this.Keyboard;
                }

                if (this.hasMouse)
                {
                    yield return this.Mouse;
                }

                foreach (Joystick joystick in this.joysticks)
                {
                    yield return joystick;
                }
            }

            /// <summary>
            /// The enabled state of the player's maps, by category, and the element bindings.
            /// </summary>
            public sealed class MapHelper
            {
                private readonly Dictionary<int, bool> categoryEnabled = new Dictionary<int, bool>();
                private readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();
                private bool allEnabled = true;

                internal MapHelper()
                {
                }

                /// <summary>
                /// Enables or disables every map.
                /// </summary>
                public void SetAllMapsEnabled(bool state)
                {
                    this.allEnabled = state;
                    this.categoryEnabled.Clear();
                }

                /// <summary>
                /// Enables or disables the maps of one category.
                /// </summary>
                public void SetMapsEnabled(bool state, int categoryId)
                {
                    this.categoryEnabled[categoryId] = state;
                }

                /// <summary>
                /// The first binding of <paramref name="actionId"/> on <paramref name="controller"/>, skipping
                /// disabled maps if asked; null if there is none.
                /// </summary>
                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    if (skipDisabledMaps && !this.IsActionEnabled(actionId))
                    {
                        return null;
                    }

                    return this.elementMaps.Find(m => m.controller == controller && m.actionId == actionId);
                }

                /// <summary>
                /// Host/test setup: adds a binding.
                /// </summary>
                public void AddElementMap(ActionElementMap map)
                {
                    this.elementMaps.Add(map);
                }

                /// <summary>
                /// False when the action is registered in a category whose maps are disabled.
                /// </summary>
                internal bool IsActionEnabled(int actionId)
                {
                    InputAction action = ReInput.mapping.GetAction(actionId);
                    if (action == null)
                    {
                        return true;
                    }

                    return this.categoryEnabled.TryGetValue(action.categoryId, out bool enabled) ? enabled : this.allEnabled;
                }
            }
        }
    }
}
