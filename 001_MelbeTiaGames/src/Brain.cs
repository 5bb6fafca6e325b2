using MelbeTiaGames.StateMachine;
using UnityEngine;

public abstract partial class Brain : RBMonoBehaviour, IStateMachineUser, IMessageReceiver {

    /// <summary>
    /// The queue of objects waiting for control. Objects will be assigned control in AIPlayer.Update based on object position in the queue.
    /// </summary>
    private System.Collections.Generic.Queue<RBMonoBehaviour> externalControlQueue;

    protected abstract void ResetDesiredVars();

    /// <summary>
    /// Gets the instance of the Brain's state machine.
    /// </summary>
    /// <value>The state machine instance.</value>
    public StateMachine.Instance StateMachineInstance { get; set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Brain"/> is in external control.
    /// Something else is controlling the owned thing.
    /// </summary>
    public bool IsInExternalControl { get { return this.ExternallyControllingObject != null; } }

    /// <summary>
    /// Gets the object that is controlling this Brain's owned thing.
    /// </summary>
    public RBMonoBehaviour ExternallyControllingObject { get; private set; }

    /// <summary>
    /// Gets the external control queue, used as a list of things wanting control.
    /// </summary>
    public System.Collections.Generic.Queue<RBMonoBehaviour> ExternalControlQueue {
        // Created on first use, so callers never see a null queue.
        get {
            if (this.externalControlQueue == null) {
                this.externalControlQueue = new System.Collections.Generic.Queue<RBMonoBehaviour>();
            }

            return this.externalControlQueue;
        }
    }

    /// <summary>
    /// Gets the controlled object.
    /// </summary>
    public WorldObject ControlledObject { get; private set; }

    protected TimerSet Timers { get; private set; }

    protected TimeSinceSet TimeSinces { get; private set; }

    /// <summary>
    /// Gets the player controlling this Brain.
    /// </summary>
    /// <value>The controlling player.</value>
    public Player ControllingPlayer { get; private set; }

    /// <summary>
    /// Binds this instance to an object. We'll use callbacks from that object to update state
    /// </summary>
    /// <param name="controlledObject">The object we'll bind to.</param>
    public virtual void BindToObject(WorldObject controlledObject) {
        // ControlledObject is set before the default player lookup because that lookup reads it.
        this.ControlledObject = controlledObject;
        this.SetControllingPlayerToDefault();

        INotificationSender notificationSender = this.ControlledObject as INotificationSender;
        if (notificationSender != null) {
            notificationSender.NotificationListeners.AddListener(this);
        }

        HealthUser healthUser = this.ControlledObject.GetComponent<HealthUser>();
        if (healthUser != null) {
            healthUser.Health.NotificationListeners.AddListener(this);
        }
    }

    /// <summary>
    /// Paired with a derived class's Update, which should do Decision-Making stuff
    /// </summary>
    /// <param name="dT">delta T.</param>
    public virtual void PreUpdate(float dT) {
        // Timers tick here before the derived Update runs, so decisions made this frame see timers
        // already advanced by dT.
        this.Timers.Update(dT);
        this.TimeSinces.Update(dT);
    }

    public virtual void SendMsg<T>(T msg) where T : struct {
        this.StateMachineInstance.SendMsg(msg);
    }

    /// <summary>
    /// Sets the controlling player.
    /// </summary>
    /// <param name="player">In player.</param>
    public void SetControllingPlayer(Player player) {
        if (player == null) {
            this.SetControllingPlayerToDefault();
            return;
        }

        this.ControllingPlayer = player;
    }

    /// <summary>
    /// Sets the controlling player to the default, which is the player controlling the object that we're owned by
    /// </summary>
    public void SetControllingPlayerToDefault() {
        this.ControllingPlayer = Player.FromGameObject(this.ControlledObject.gameObject);
    }

    protected override void Initialize() {
        base.Initialize();

        this.Timers = new TimerSet(this);
        this.TimeSinces = new TimeSinceSet();

        // The state machine exists from Initialize onward. LateInitialize sends its first message,
        // so any SendMsg call before Initialize has run finds a null StateMachineInstance.
        StateMachine.Instantiate(this);
    }

    protected override void LateInitialize() {
        base.LateInitialize();

        this.SendMsg(new CommonMessages.InitializationCompleted());
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Mirrors BindToObject. This also reads ControlledObject, so destroying a brain that was
        // never bound fails here.
        INotificationSender notificationSender = this.ControlledObject as INotificationSender;
        if (notificationSender != null) {
            notificationSender.NotificationListeners.RemoveListener(this);
        }

        HealthUser healthUser = this.ControlledObject.GetComponent<HealthUser>();
        if (healthUser != null) {
            healthUser.Health.NotificationListeners.RemoveListener(this);
        }
    }

    protected class BrainStateMachine : StateMachine {
        private static void Handle(StateMachine.Instance instance, Brain.Messages.Destroy msg) {
            StateMachine.ChangeState<Brain.BrainStateMachine.Destroy>(instance);
        }

        [State.InitialState]
        protected class Initialize : StateMachine.State {
            private static void Handle(StateMachine.Instance instance, Brain.Messages.Update msg) {
                // Brains stay in Initialize until the object belongs to a room. Each Update
                // retries, and the move to Normal happens on the first frame a containing room is
                // found.
                StateMachine.StateNextHandler(instance, ref msg);

                Brain brain = (Brain)instance.User;
                var controlledObj = brain.ControlledObject;
                var owningRoom = controlledObj.GetContainingRoom();
                if (owningRoom)
                {
                    // We want the brain to not process anything until the room has chosen which
                    // enemies to turn on. As a hack, we change state only if the destroy room is present,
                    // otherwise we just remain in the Initialize state.
                    owningRoom.SendMsg(new Notify.InitializationCompleted()
                    {
                        Brain = brain,
                        ControlledObject = controlledObj
                    });
                    StateMachine.ChangeState<BrainStateMachine.Normal>(instance);
                }
            }

            /// <summary>
            /// While still initializing, pause and resume only record the controller. Normal.Enter
            /// then sees it and goes straight to StandBy.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.PauseControl msg) {
                Brain brain = (Brain)instance.User;
                brain.ExternallyControllingObject = msg.ExternallyControllingObject;
            }    

            private static void Handle(StateMachine.Instance instance, Messages.ResumeControl msg) {
                Brain brain = (Brain)instance.User;
                brain.ExternallyControllingObject = null;
            }
        }

        protected class Normal : StateMachine.State {
            private static void Enter(StateMachine.Instance instance) {
                Brain brain = (Brain)instance.User;
                if (brain.ExternallyControllingObject != null) {
                    StateMachine.ChangeState<StandBy>(instance);
                }
            }  

            /// <summary>
            /// Normal has no ResumeControl handler of its own, so a resume sent while not paused
            /// does nothing here.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Messages.PauseControl msg) {
                Brain brain = (Brain)instance.User;
                brain.ExternallyControllingObject = msg.ExternallyControllingObject;
                StateMachine.ChangeState<StandBy>(instance);
            }
        }

        protected class StandBy : StateMachine.State {
            private static void Enter(StateMachine.Instance instance) {
                Brain brain = (Brain)instance.User;
                // Clears movement and attack intent so the brain leaves no leftover input active
                // while another object has control.
                brain.ResetDesiredVars();
            }

            private static void Exit(StateMachine.Instance instance) {
                Brain brain = (Brain)instance.User;
                // Leaving StandBy by any path, including Destroy, drops the controller.
                // Controllers still waiting in the queue are kept.
                brain.ExternallyControllingObject = null;
            }

            private static void Handle(StateMachine.Instance instance, Messages.PauseControl msg) {
                Brain brain = (Brain)instance.User;
                string requestStatement = $"Brain for Char [{brain.ControlledObject.name}] received request to pause control while already in external control. We'll queue control, which may be fine. Requesting object [{msg.ExternallyControllingObject.name}]";
                // A second pause request does not take over. It waits its turn and gains control
                // on the next ResumeControl.
                brain.ExternalControlQueue.Enqueue(msg.ExternallyControllingObject);
            }

            private static void Handle(StateMachine.Instance instance, Messages.ResumeControl msg) {
                Brain brain = (Brain)instance.User;

                // Resume does not check which object sends it. Any resume passes control to the
                // next queued requester, or returns to Normal when the queue is empty.
                if (brain.ExternalControlQueue.Count > 0) {
                    // if there's something in the queue, let it take over!
                    brain.ExternallyControllingObject = brain.ExternalControlQueue.Dequeue();
                    brain.ResetDesiredVars();
                } else {
                    StateMachine.ChangeState<BrainStateMachine.Normal>(instance);
                }
            }
        }

        protected class Destroy : StateMachine.State {
            private static void Enter(StateMachine.Instance instance) {
                Brain brain = (Brain)instance.User;
                GameObject.Destroy(brain.gameObject);
            }
        }
    }

    public static partial class Messages {
        public struct Configure {
            public WorldObject ControlledObject;
        }

        public struct PauseControl {
            public RBMonoBehaviour ExternallyControllingObject;
        }

        public struct ResumeControl {
            public object ExternallyControllingObject;
        }

        public struct Update {
            public float DeltaTime;
        }
    }

    public static class Notify {
        public struct InitializationCompleted {
            public Brain Brain;
            public WorldObject ControlledObject;
        }
    }
}
