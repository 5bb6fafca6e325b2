/*
 * Exercises the state machine library on small user classes. Door's machine has an initial Idle
 * and an Active state holding Walk and Run. Lamp's machine declares an abstract state before its
 * concrete subclass. Bell is a plain receiver served by a message dispatcher. Door's states write
 * each enter, exit and handled message into Door's log, and Bell's handlers write into Bell's own
 * log, so the tests compare a log with the expected order of calls. Door needs Instantiate before
 * any message, because SendMsg goes through the instance that Instantiate sets.
 */
using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using Xunit;

namespace MelbeTiaGames.Tests.StateMachine
{
    /// <summary>
    /// Job 45: the state machine library through its public API, as the game's classes use it.
    /// </summary>
    public class StateMachineTests
    {
        /// <summary>
        /// Empty message types: handlers are chosen by these types alone.
        /// </summary>
        public struct Ping
        {
        }

        public struct Go
        {
        }

        public struct Switch
        {
        }

        /// <summary>
        /// A user class with one nested state machine: Idle (initial) and Active, which holds Walk and Run.
        /// </summary>
        public class Door : IStateMachineUser, IMessageReceiver
        {
            /// <summary>
            /// Every state writes here through Write, which casts the instance's user back to Door.
            /// </summary>
            public readonly List<string> Log = new List<string>();

            public MelbeTiaGames.StateMachine.StateMachine.Instance StateMachineInstance { get; set; }

            /// <summary>
            /// Forwards every message to the machine instance, which chooses the handler from the
            /// current state.
            /// </summary>
            public void SendMsg<T>(T msg) where T : struct
            {
                this.StateMachineInstance.SendMsg(msg);
            }

            /// <summary>
            /// Static because the state methods are static and get only the instance; Door is
            /// reached through the instance's user.
            /// </summary>
            private static void Write(MelbeTiaGames.StateMachine.StateMachine.Instance instance, string line)
            {
                ((Door)instance.User).Log.Add(line);
            }

            /// <summary>
            /// Each state is a nested class whose static Enter, Exit and Handle methods the library
            /// calls; a class nested inside another state is that state's child.
            /// </summary>
            private class DoorStateMachine : MelbeTiaGames.StateMachine.StateMachine
            {
                [State.InitialState]
                private class Idle : State
                {
                    private static void Enter(Instance instance) { Write(instance, "Enter Idle"); }
                    private static void Exit(Instance instance) { Write(instance, "Exit Idle"); }
                    private static void Handle(Instance instance, Ping msg) { Write(instance, "Idle Ping"); }
                    /// <summary>
                    /// The target is the child Walk itself, so leaving Idle enters Active and then
                    /// Walk.
                    /// </summary>
                    private static void Handle(Instance instance, Go msg) { ChangeState<Active.Walk>(instance); }
                }

                private class Active : State
                {
                    private static void Enter(Instance instance) { Write(instance, "Enter Active"); }
                    private static void Exit(Instance instance) { Write(instance, "Exit Active"); }
                    private static void Handle(Instance instance, Ping msg) { Write(instance, "Active Ping"); }

                    internal class Walk : State
                    {
                        private static void Enter(Instance instance) { Write(instance, "Enter Walk"); }
                        private static void Exit(Instance instance) { Write(instance, "Exit Walk"); }

                        private static void Handle(Instance instance, Ping msg)
                        {
                            Write(instance, "Walk Ping");
                            // Passes the same message on to the parent, so a Ping in Walk logs
                            // Walk Ping and then Active Ping.
                            StateNextHandler(instance, in msg);
                        }

                        /// <summary>
                        /// Run is Walk's sibling under Active, so only Walk exits and Run enters;
                        /// Active stays entered.
                        /// </summary>
                        private static void Handle(Instance instance, Switch msg) { ChangeState<Run>(instance); }
                    }

                    private class Run : State
                    {
                        private static void Enter(Instance instance) { Write(instance, "Enter Run"); }
                        private static void Exit(Instance instance) { Write(instance, "Exit Run"); }
                    }
                }
            }
        }

        /// <summary>
        /// A user class whose machine declares an abstract state before the state that derives from it.
        /// </summary>
        public class Lamp : IStateMachineUser
        {
            public MelbeTiaGames.StateMachine.StateMachine.Instance StateMachineInstance { get; set; }

            private class LampStateMachine : MelbeTiaGames.StateMachine.StateMachine
            {
                private abstract class Lit : State
                {
                }

                [State.InitialState]
                private class Bright : Lit
                {
                }
            }
        }

        [Fact]
        public void InstantiateEntersTheInitialState()
        {
            var door = new Door();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(door);
            Assert.Equal(new[] { "Enter Idle" }, door.Log);
            Assert.Contains("Idle", door.StateMachineInstance.CurrentStateName);
        }

        [Fact]
        public void MessageReachesTheHandlerOfItsTypeInTheCurrentState()
        {
            var door = new Door();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(door);
            // Idle has no handler for Switch, so the message is dropped without a log entry or a
            // change of state.
            door.SendMsg(new Switch());
            door.SendMsg(new Ping());
            Assert.Equal(new[] { "Enter Idle", "Idle Ping" }, door.Log);
        }

        [Fact]
        public void StateNextHandlerPassesTheMessageOnToTheParentState()
        {
            var door = new Door();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(door);
            door.SendMsg(new Go());
            // Clearing the log after Go leaves only the Ping's entries.
            door.Log.Clear();
            door.SendMsg(new Ping());
            Assert.Equal(new[] { "Walk Ping", "Active Ping" }, door.Log);
        }

        [Fact]
        public void ChangeStateExitsAndEntersOnlyBelowTheLowestCommonParent()
        {
            var door = new Door();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(door);
            door.SendMsg(new Go());
            // Idle and Active are both top-level states, so only the machine itself is common to
            // them: Idle exits, then Active and Walk enter from the outside in.
            Assert.Equal(new[] { "Enter Idle", "Exit Idle", "Enter Active", "Enter Walk" }, door.Log);
            door.Log.Clear();
            door.SendMsg(new Switch());
            Assert.Equal(new[] { "Exit Walk", "Enter Run" }, door.Log);
            Assert.Contains("Run", door.StateMachineInstance.CurrentStateName);
        }

        [Fact]
        public void AbstractStateDeclaredBeforeItsSubclassIsFoldedIntoIt()
        {
            var lamp = new Lamp();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(lamp);
            // The current state is the concrete Bright; the abstract Lit declared before it does
            // not become a state of its own.
            Assert.Contains("Bright", lamp.StateMachineInstance.CurrentStateName);
        }

        [Fact]
        public void SecondInstantiateOnTheSameUserThrows()
        {
            var door = new Door();
            MelbeTiaGames.StateMachine.StateMachine.Instantiate(door);
            Assert.Throws<MelbeTiaGames.StateMachine.StateMachine.StateMachineException>(
                () => MelbeTiaGames.StateMachine.StateMachine.Instantiate(door));
        }

        /// <summary>
        /// A plain receiver whose private Handle methods the dispatcher finds.
        /// </summary>
        public class Bell : IMessageReceiver
        {
            /// <summary>
            /// One dispatcher is shared by all Bells; it matches Handle methods to the message's
            /// type.
            /// </summary>
            private static readonly MessageDispatcher<Bell> Dispatcher = new MessageDispatcher<Bell>();

            public readonly List<string> Log = new List<string>();

            public bool Handled { get; private set; }

            public void SendMsg<T>(T msg) where T : struct
            {
                // Dispatch reports whether a handler for the message's type was found, and the
                // test reads that result.
                this.Handled = Dispatcher.Dispatch(this, msg);
            }

            private void Handle(Ping msg)
            {
                this.Log.Add("Ping");
            }

            private void Handle(Go msg)
            {
                this.Log.Add("Go");
            }
        }

        [Fact]
        public void MessageDispatcherCallsTheHandlerOfTheMessagesTypeOnly()
        {
            var bell = new Bell();
            bell.SendMsg(new Go());
            Assert.True(bell.Handled);
            bell.SendMsg(new Switch());
            Assert.False(bell.Handled);
            Assert.Equal(new[] { "Go" }, bell.Log);
        }

        [Fact]
        public void BoxedMessageSenderDeliversAsTheConcreteType()
        {
            var bell = new Bell();
            // Messages held as object are delivered in order to the handlers of their concrete
            // types.
            object[] boxed = { new Ping(), new Go() };
            foreach (var msg in boxed)
            {
                BoxedMessageSender.SendMsg(bell, msg);
            }

            Assert.Equal(new[] { "Ping", "Go" }, bell.Log);
        }
    }
}
