// Replaces Rewired's ReInput (Rewired): the input system's players, controllers and actions.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rewired
{
    /// <summary>
    /// The input system: two players (ids 0 and 1) and a system player, a keyboard and a mouse, the joysticks the
    /// host connects and the actions it registers. <see cref="Reset"/> starts it afresh.
    /// </summary>
    public static class ReInput
    {
        /// <summary>Whether the input system is ready (always).</summary>
        public static bool isReady => true;

        /// <summary>The players.</summary>
        public static PlayerHelper players { get; private set; } = new PlayerHelper();

        /// <summary>The connected controllers.</summary>
        public static ControllerHelper controllers { get; private set; } = new ControllerHelper();

        /// <summary>The actions.</summary>
        public static MappingHelper mapping { get; private set; } = new MappingHelper();

        /// <summary>
        /// Host/test setup: forgets all input state, joysticks, actions and assignments.
        /// </summary>
        public static void Reset()
        {
            players = new PlayerHelper();
            controllers = new ControllerHelper();
            mapping = new MappingHelper();
        }

        /// <summary>
        /// The players.
        /// </summary>
        public sealed class PlayerHelper
        {
            private readonly List<Player> players = new List<Player> { new Player(0, "Player0"), new Player(1, "Player1") };

            internal PlayerHelper()
            {
                this.Players = new ReadOnlyCollection<Player>(this.players);
                this.SystemPlayer = new Player(9999999, "SYSTEM");
            }

            /// <summary>The players, without the system player.</summary>
            public IList<Player> Players { get; }

            /// <summary>The player that always exists for system-level input.</summary>
            public Player SystemPlayer { get; }

            internal IEnumerable<Player> AllPlayers
            {
                get
                {
                    foreach (Player player in this.players)
                    {
                        yield return player;
                    }

                    yield return this.SystemPlayer;
                }
            }

            /// <summary>
            /// The player with id <paramref name="playerId"/>, or null.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId == this.SystemPlayer.id)
                {
                    return this.SystemPlayer;
                }

                return playerId >= 0 && playerId < this.players.Count ? this.players[playerId] : null;
            }
        }

        /// <summary>
        /// The connected controllers.
        /// </summary>
        public sealed class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();
            private int nextJoystickId;

            internal ControllerHelper()
            {
                this.Joysticks = new ReadOnlyCollection<Joystick>(this.joysticks);
            }

            /// <summary>The keyboard.</summary>
            public Keyboard Keyboard { get; } = new Keyboard();

            /// <summary>The mouse.</summary>
            public Mouse Mouse { get; } = new Mouse();

            /// <summary>The connected joysticks.</summary>
            public IList<Joystick> Joysticks { get; }

            /// <summary>
            /// Whether any player holds the controller of type <paramref name="controllerType"/> with id
            /// <paramref name="controllerId"/>.
            /// </summary>
            public bool IsControllerAssigned(ControllerType controllerType, int controllerId)
            {
                Controller controller = controllerType == ControllerType.Keyboard ? this.Keyboard
                    : controllerType == ControllerType.Mouse ? this.Mouse
                    : this.joysticks.Find(j => j.id == controllerId);
                if (controller == null)
                {
                    return false;
                }

                foreach (Player player in players.AllPlayers)
                {
                    if (player.controllers.Holds(controller))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Host/test setup: connects a joystick.
            /// </summary>
            public Joystick AddJoystick(string hardwareName)
            {
                var joystick = new Joystick(this.nextJoystickId++, hardwareName);
                this.joysticks.Add(joystick);
                return joystick;
            }

            /// <summary>
            /// Host/test setup: disconnects a joystick, taking it from its player.
            /// </summary>
            public void RemoveJoystick(Joystick joystick)
            {
                this.joysticks.Remove(joystick);
                foreach (Player player in players.AllPlayers)
                {
                    player.controllers.RemoveController(joystick);
                }
            }
        }

        /// <summary>
        /// The actions.
        /// </summary>
        public sealed class MappingHelper
        {
            private readonly List<InputAction> actions = new List<InputAction>();

            internal MappingHelper()
            {
                this.Actions = new ReadOnlyCollection<InputAction>(this.actions);
            }

            /// <summary>The registered actions, in registration order.</summary>
            public IList<InputAction> Actions { get; }

            /// <summary>
            /// The action with id <paramref name="actionId"/>, or null.
            /// </summary>
            public InputAction GetAction(int actionId)
            {
                return this.actions.Find(a => a.id == actionId);
            }

            /// <summary>
            /// Host/test setup: registers an action in map category <paramref name="categoryId"/>.
            /// </summary>
            public InputAction AddAction(int id, string name, int categoryId = 0)
            {
                var action = new InputAction(id, name, categoryId);
                this.actions.Add(action);
                return action;
            }
        }
    }
}
