/*
 * Base component for room encounters, driven by a message-based state machine: Initialize,
 * WaitingToBegin, InProgress with IntroCinematic and Playing substates, then Complete with
 * PostCompleteDelay and Succeeded or Failed. Initialize builds the timers, time-since counters,
 * listeners and state machine instance; LateInitialize sends InitializationCompleted, and each
 * Unity Update advances the timers and sends an Update message. During Playing, derived classes
 * decide the outcome through CheckForSuccess and CheckForFailure, or the time limit sets it.
 * Complete fires events, reopens locked doors on success and notifies listeners. A Begin received
 * before initialization finishes is remembered and acted on when WaitingToBegin is entered.
 */
using System;
using MelbeTiaGames.Sparklite;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using StateMachine = MelbeTiaGames.StateMachine.StateMachine;
using UnityEngine.Events;
using UnityEngine.UI;

public abstract partial class Encounter : RBMonoBehaviour, IStateMachineUser, IMessageReceiver
{
    /// <summary>
    /// Names of timers started on Timers; the TimerCompleted handlers compare msg.TimerId against
    /// these and forward any other id.
    /// </summary>
    protected static class TimerIDs
    {
        public const string PostCompleteDelay = "PostCompleteDelay";
        public const string PlayTimeExpired = "PlayTimeExpired";
    }

    protected static class TimeSince
    {
        /// <summary>
        /// Key into TimeSinces; reset to zero on entering Playing and compared with
        /// durationInSeconds by IsInProgressTimeUp.
        /// </summary>
        public const string EncounterInProgress = "EncounterInProgress";
    }

    /// <summary>
    /// Incomplete is the starting value; reaching Succeeded or Failed requires one of the other
    /// two.
    /// </summary>
    protected enum CompletionStatus
    {
        Incomplete,
        Success,
        Failure
    }

    [Header ("Encounter")]

    [Tooltip ("Play win fanfare sound effect")]
    [SerializeField]
    protected bool playWinFanafareSFX;

    [Tooltip ("When true, will attempt to lock the player in when the encounter begins")]
    [SerializeField]
    private bool isLockedEncounter;
    /// <summary>
    /// Set by SetDoors; during lock-in this door is flagged to close after the player leaves it
    /// instead of being closed at once.
    /// </summary>
    private Door doorToEnter;
    /// <summary>
    /// Set by SetDoors and used unless overrideDoorsToControl has entries.
    /// </summary>
    private Door[] doorsToControl;

    /// <summary>
    /// Chooses CloseImmediately or Close for every controlled door except the entry door.
    /// </summary>
    [Tooltip ("Immediately shut the doors if it's a locked encounter.")]
    [SerializeField]
    [ConditionalShow ("isLockedEncounter")]
    private bool closeDoorsImmediately = true;

    /// <summary>
    /// When true, entering Playing starts the PlayTimeExpired timer for durationInSeconds;
    /// SetTimeLimit also sets this.
    /// </summary>
    [Tooltip("When true, will attempt to lock the player in when the encounter begins")]
    [SerializeField]
    private bool isTimedEncounter;

    /// <summary>
    /// When assigned and there is no countdown, IntroCinematic plays this before Playing.
    /// </summary>
    [SerializeField]
    private CinematicManager cinematicOnBegin;

    [Tooltip ("OBSOLETE: If you want to begin an Encounter automatically, either assign it to a Room or start it through a callback.")]
    [SerializeField]
    private bool beginAutomatically;

    /// <summary>
    /// Set when Begin arrives during Initialize; WaitingToBegin.Enter then goes straight to
    /// InProgress.
    /// </summary>
    private bool hasReceivedBeginDuringInit = false;

    [Tooltip ("Duration for timed encounters in seconds")]
    [SerializeField]
    [ConditionalShow ("isTimedEncounter")]
    private float durationInSeconds;

    [Tooltip ("Outcome for the encounter if the time expires.")]
    [SerializeField]
    [ConditionalShow ("isTimedEncounter")]
    private CompletionStatus outcomeOnTimesUp;

    [Tooltip ("Duration to wait before moving to Success or Failure.")]
    [SerializeField]
    private float postCompleteDelay;

    [Tooltip ("Object to activate on success")]
    [SerializeField]
    private GameObject rewardToActivate;

    [Tooltip ("Event to trigger on start")]
    [SerializeField]
    private UnityEvent onStartEvent;

    [Tooltip ("Event to trigger on success")]
    [SerializeField]
    private UnityEvent onSuccessEvents;

    [Tooltip ("Event to trigger on any outcome")]
    [SerializeField]
    private UnityEvent onFinishedEvent;

    [Header ("Minigame Encounter")]
    [Tooltip("Minigame HUD, shown during Countdown")]
    [SerializeField]
    private MinigameHUD minigameHUDPrefab;

    [Tooltip("Whether or not the Encounter should have a countdown before starting.")]
    [SerializeField]
    private bool hasCountdown = false;

    /// <summary>
    /// Number passed to the countdown cinematic; it only counts when above zero.
    /// </summary>
    [SerializeField]
    [ConditionalShow("hasCountdown", true)]
    private int countdownTime = 0;

    /// <summary>
    /// Takes the place of the doors from SetDoors whenever it has at least one entry.
    /// </summary>
    [SerializeField]
    private Door[] overrideDoorsToControl;

    private bool HasCountdown
    {
        get
        {
            // Both parts are needed: hasCountdown true with countdownTime 0 gives no countdown.
            return this.hasCountdown && this.countdownTime > 0;
        }
    }

    /// <summary>
    /// Stays null when no HUD prefab is assigned, so the success and fail display is skipped.
    /// </summary>
    private MinigameHUD minigameHUD;

    private TimerSet timers;

    private TimeSinceSet timeSinces;

    private Hero cachedHero;

    private CompletionStatus completionStatus;

    // Derived class should handle logic about what the condition is for an encounter success
    protected abstract bool CheckForSuccess();

    // Derived class should handle logic about what the condition is for an encounter failure
    protected abstract bool CheckForFailure ();

    // Properties
    public bool IsLockedEncounter { get { return this.isLockedEncounter; } private set { isLockedEncounter = value; } }

    /// <summary>
    /// Becomes true on entering InProgress and is never reset in this class.
    /// </summary>
    public bool IsStarted { get; protected set; }

    public bool IsCompleted { get { return this.completionStatus != CompletionStatus.Incomplete; } }

    public bool IsSuccess { get { return this.completionStatus == CompletionStatus.Success; } }

    public bool IsFailure { get { return this.completionStatus == CompletionStatus.Failure; } }

    public bool IsInProgressTimeUp
    {
        // Example: with a duration of 30, the counter reaching 30.0 after Playing starts gives
        // true; a duration of 0 gives true from the first frame.
        get { return this.TimeSinces[TimeSince.EncounterInProgress] >= this.durationInSeconds; }
    }

    public StateMachine.Instance StateMachineInstance { get; set; }

    public NotificationListeners NotificationListeners { get; private set; }

    public GameObject RewardToActivate { get { return this.rewardToActivate; } protected set { this.rewardToActivate = value; } }

    // Cinematic on begin
    public CinematicManager CinematicOnBegin { get { return this.cinematicOnBegin; } set { this.cinematicOnBegin = value; } }

    protected TimerSet Timers { get { return this.timers; } }

    protected TimeSinceSet TimeSinces { get { return this.timeSinces; } }

    /// <summary>
    /// Looks up player 0's hero on first use and caches it; while no player object exists it
    /// returns null and tries again on the next call.
    /// </summary>
    protected Hero PlayerHero
    {
        get
        {
            if (this.cachedHero == null)
            {
                var heroObj = Player.FromIndex(0).PlayerObject;
                if (heroObj)
                {
                    this.cachedHero = heroObj.GetComponent<Hero>();
                }
            }

            return this.cachedHero;
        }
    }

    protected float PostCompleteDelay { get { return this.postCompleteDelay; } set { this.postCompleteDelay = value; } }

    protected CompletionStatus CompletionOutcome { get { return this.completionStatus; } set { this.completionStatus = value; } }

    /// <summary>
    /// An empty override array falls back to the SetDoors list, which can itself be null.
    /// </summary>
    protected Door[] DoorsToControl
    {
        get
        {
            if (this.overrideDoorsToControl != null && this.overrideDoorsToControl.Length != 0)
            {
                return this.overrideDoorsToControl;
            }
            else
            {
                return this.doorsToControl;
            }
        }
    }

    /// <summary>
    /// Forwards to the state machine instance created in Initialize, so it must not be called
    /// before that.
    /// </summary>
    public void SendMsg<T> (T msg) where T : struct
    {
        this.StateMachineInstance.SendMsg(msg);
    }

    /// <summary>
    /// Begin only has an effect in Initialize, where it is remembered, and in WaitingToBegin, where
    /// it starts the encounter; later states shown here don't handle it.
    /// </summary>
    public void TryBegin ()
    {
        this.SendMsg (new Messages.Begin ());
    }

    /// <summary>
    /// The entering door is expected to also appear in doors if it should get the special
    /// entry-door handling during lock-in.
    /// </summary>
    public void SetDoors(Door enteringDoor, params Door[] doors)
    {
        this.doorToEnter = enteringDoor;
        this.doorsToControl = doors;
    }

    /* Encounter State Machine
        Initialize
            *Sends InitializationCompleted*
        WaitingToBegin
            Handles Begin
        InProgress
            IntroCinematic
                Play intro cinematic
                Handle CinematicCompleted
            Playing
                *Test for succeed, fail, or time expired*
                    Handle Update
                        Test for Success or Failure
                    Handle TimerCompleted with PlayTimeExpired
        Complete
            PostComplete Delay
                // Does not Update until after the delay has elapsed.
                Handle TimerCompleted with PostCompleteDelay
            Succeeded/Failed
     */
    protected class EncounterStateMachine : StateMachine
    {
        /// <summary>
        /// The machine starts here until LateInitialize sends InitializationCompleted.
        /// </summary>
        [StateMachine.State.InitialState]
        protected class Initialize : StateMachine.State
        {
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // The message is passed on to the next handler before the state change.
                StateMachine.StateNextHandler(instance, ref msg);
                StateMachine.ChangeState<WaitingToBegin>(instance);
            }

            private static void Handle (Instance instance, Encounter.Messages.Begin msg)
            {
                ((Encounter)instance.User).hasReceivedBeginDuringInit = true;
            }
        }

        protected class WaitingToBegin : StateMachine.State
        {
            /// <summary>
            /// Covers a Begin that arrived before initialization finished.
            /// </summary>
            private static void Enter (Instance instance)
            {
                // If we have a encounter set to be automatically begun, do so
                if (((Encounter)instance.User).hasReceivedBeginDuringInit)
                {
                    StateMachine.ChangeState<InProgress>(instance);
                }
            }

            private static void Handle (Instance instance, Encounter.Messages.Begin beginMsg)
            {
                // Upon a message that we should begin, go to the in progress state
                StateMachine.ChangeState<InProgress>(instance);
            }
        }

        protected class InProgress : StateMachine.State
        {
            private static void Enter (Instance instance)
            {
                // Order matters: the HUD exists before the countdown cinematic needs it, and
                // OnInProgressEnter runs before any substate, so derived setup is done before the
                // first success check.
                Encounter encounter = (Encounter)instance.User;
                encounter.IsStarted = true;

                if (encounter.minigameHUDPrefab != null)
                {
                    encounter.minigameHUD = (MinigameHUD)encounter.minigameHUDPrefab.ShowOnCamera (Singleton<CameraManager>.Instance.Camera, null, null);
                }

                if (encounter.onStartEvent != null)
                {
                    encounter.onStartEvent.Invoke ();
                }
                
                CloseLockedEncounterDoors(instance);
                encounter.OnInProgressEnter();
                GoToCountdownOrBegin (instance);
            }

            private static void Exit (Instance instance)
            {
                ((Encounter)instance.User).OnInProgressExit ();
            }

            private static void CloseLockedEncounterDoors(Instance instance)
            {
                Encounter encounter = (Encounter)instance.User;

                // Doors are only touched for locked encounters with a door list.
                if (encounter.DoorsToControl != null && encounter.IsLockedEncounter)
                {
                    for (int t = 0; t < encounter.DoorsToControl.Length; t++)
                    {
                        Door door = encounter.DoorsToControl[t];

                        // Handle the door specially if it is the door that the player just came in through
                        if (door == encounter.doorToEnter)
                        {
                            // The entry door is left for the player to finish walking through and
                            // closes afterwards.
                            door.ForceCloseAfterUserLeavesDoor = true;
                        }
                        else
                        {
                            if (encounter.closeDoorsImmediately)
                            {
                                door.SendMsg(new Door.Messages.CloseImmediately());
                            }
                            else
                            {
                                door.SendMsg(new Door.Messages.Close());
                            }
                        }
                    }
                }
            }

            private static void GoToCountdownOrBegin (Instance instance)
            {
                // If we have a countdown, go to the pre playing stage where the countdown takes place.
                Encounter encounter = (Encounter)instance.User;

                // A countdown takes precedence over cinematicOnBegin; with neither, play starts at
                // once.
                if (encounter.HasCountdown || encounter.cinematicOnBegin != null)
                {
                    StateMachine.ChangeState<IntroCinematic>(instance);
                }
                else
                {
                    StateMachine.ChangeState<Playing>(instance);
                }
            }

            protected class IntroCinematic : StateMachine.State
            {
                private static void Enter(Instance instance)
                {
                    // The countdown cinematic is built fresh each time and shows on the HUD
                    // instance from InProgress.Enter.
                    Encounter minigame = (Encounter)instance.User;
                    CinematicManager manager = null;

                    if (minigame.HasCountdown)
                    {
                        manager = MinigameCountdownCinematic.BuildCinematic(1f, minigame.countdownTime, minigame.minigameHUD);
                    }
                    else
                    {
                        manager = minigame.cinematicOnBegin;
                    }

                    manager.StartCinematic();
                    // Completion is reported back as a message so the change to Playing happens
                    // through the state machine.
                    manager.CinematicComplete += delegate ()
                    {
                        minigame.SendMsg(new Encounter.Messages.CinematicCompleted());
                    };
                }

                private static void Handle(Instance instance, Encounter.Messages.CinematicCompleted msg)
                {
                    StateMachine.ChangeState<Playing>(instance);
                }
            }

            protected class Playing : StateMachine.State
            {
                private static void Enter (Instance instance)
                {
                    Encounter encounter = (Encounter)instance.User;
                    // The in-progress counter starts at zero here, after any intro or countdown,
                    // so intro time doesn't count toward the limit.
                    encounter.TimeSinces[TimeSince.EncounterInProgress] = 0f;

                    if (encounter.isTimedEncounter)
                    {
                        encounter.Timers.StartTimer(TimerIDs.PlayTimeExpired, encounter.durationInSeconds);
                    }

                    encounter.OnPlayingEnter();
                }

                /// <summary>
                /// Runs each frame while Playing: the derived update hook first, then the outcome
                /// checks.
                /// </summary>
                private static void Handle (Instance instance, CommonMessages.Update msg)
                {
                    Encounter encounter = (Encounter)instance.User;

                    encounter.OnPlayingUpdate();

                    // Check for success first, in the event they win on the last frame
                    if (encounter.CheckForSuccess())
                    {
                        encounter.completionStatus = CompletionStatus.Success;
                        StateMachine.ChangeState<Complete>(instance);
                    }

                    // Only checked when no success was found in this same update.
                    else if (encounter.CheckForFailure())
                    {
                        encounter.completionStatus = CompletionStatus.Failure;
                        StateMachine.ChangeState<Complete>(instance);
                    }

                    // The Update message is passed on to the next handler even on a frame where
                    // the state changed.
                    StateMachine.StateNextHandler(instance, ref msg);
                }

                /// <summary>
                /// Time expiry sets the outcome from outcomeOnTimesUp without calling either check.
                /// </summary>
                private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
                {
                    if (msg.TimerId == TimerIDs.PlayTimeExpired)
                    {
                        Encounter encounter = (Encounter)instance.User;
                        encounter.CompletionOutcome = encounter.outcomeOnTimesUp;
                        StateMachine.ChangeState<Complete>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }
        }

        protected class Complete : StateMachine.State
        {
            /// <summary>
            /// The finished event fires on entry for either outcome, before any post-complete
            /// delay.
            /// </summary>
            private static void Enter (Instance instance)
            {
                Encounter encounter = (Encounter)instance.User;
                if (encounter.onFinishedEvent != null)
                {
                    encounter.onFinishedEvent.Invoke ();
                }

                if (encounter.postCompleteDelay > 0f)
                {
                    StateMachine.ChangeState<PostCompleteDelay>(instance);
                }
                else
                {
                    GoToSuccessOrFail (instance);
                }
            }

            /// <summary>
            /// Example: a timed encounter whose outcomeOnTimesUp is Incomplete ends here and
            /// throws.
            /// </summary>
            private static void GoToSuccessOrFail (Instance instance)
            {
                Encounter encounter = (Encounter)instance.User;

                if (encounter.CompletionOutcome == CompletionStatus.Success)
                {
                    StateMachine.ChangeState<Succeeded>(instance);
                }
                else if (encounter.CompletionOutcome == CompletionStatus.Failure)
                {
                    StateMachine.ChangeState<Failed>(instance);
                }
                else
                {
                    throw new MelbeTiaGames.StateMachine.StateMachine.StateMachineException (string.Format ("StateMachine of {0} reached Complete without receiving a status of Success or Failure.", encounter.gameObject.name));
                }
            }

            protected class PostCompleteDelay : StateMachine.State
            {
                private static void Enter (Instance instance)
                {
                    Encounter encounter = (Encounter)instance.User;
                    // Only this timer is expected to be running while in this state.
                    encounter.Timers.StartTimer(TimerIDs.PostCompleteDelay, encounter.postCompleteDelay);
                }

                private static void Handle (Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Timers are responded to when control is given back to the state machine, which is this frame.
                    // Since that is the only timer running, we can just instantly go to success or failure.
                    if (msg.TimerId == TimerIDs.PostCompleteDelay)
                    {
                        Encounter.EncounterStateMachine.Complete.GoToSuccessOrFail (instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class Succeeded : StateMachine.State
            {
                /// <summary>
                /// Order: HUD result, doors, reward, Succeeded notification, OnSuccessEnter hook,
                /// then the success events.
                /// </summary>
                private static void Enter (Instance instance)
                {
                    Encounter encounter = (Encounter)instance.User;

                    if (encounter.minigameHUD != null)
                    {
                        encounter.minigameHUD.ShowSuccess();
                    }

                    OpenLockInEncounterDoors(instance);

                    encounter.SetRewardEnabled(true);

                    encounter.NotificationListeners.SendMessageToAll(new Encounter.Notify.Succeeded());

                    encounter.OnSuccessEnter();

                    if (encounter.onSuccessEvents != null)
                    {
                        encounter.onSuccessEvents.Invoke();
                    }
                }

                /// <summary>
                /// Reverses the lock-in for locked encounters: the entry door's close-after-leaving
                /// flag is cleared, unlocked doors open and locked ones are sent Close.
                /// </summary>
                private static void OpenLockInEncounterDoors(Instance instance)
                {
                    Encounter encounter = (Encounter)instance.User;
                    if (encounter.DoorsToControl != null && encounter.IsLockedEncounter)
                    {
                        for (int t = 0; t < encounter.DoorsToControl.Length; t++)
                        {
                            Door door = encounter.DoorsToControl[t];

                            door.ForceCloseAfterUserLeavesDoor = false;

                            // Only open the door if it is unlocked to open. Otherwise force close
                            if (!door.IsLocked)
                            {
                                door.SendMsg(new Door.Messages.Open());
                            }
                            else
                            {
                                door.SendMsg(new Door.Messages.Close());
                            }
                        }
                    }
                }
            }

            protected class Failed : StateMachine.State
            {
                /// <summary>
                /// Unlike Succeeded, this leaves the controlled doors and the reward as they are.
                /// </summary>
                private static void Enter (Instance instance)
                {
                    Encounter encounter = (Encounter)instance.User;

                    if (encounter.minigameHUD != null)
                    {
                        encounter.minigameHUD.ShowFail();
                    }

                    encounter.NotificationListeners.SendMessageToAll(new Encounter.Notify.Failed ());
                    encounter.OnFailEnter();
                }
            }
        }
    }

    /// <summary>
    /// Called from LateInitialize after the reward is hidden and before InitializationCompleted is
    /// sent.
    /// </summary>
    protected virtual void OnLateInitialize()
    {
        // Nothing by default
    }

    protected virtual void OnFailEnter()
    {
        // Nothing by default
    }

    /// <summary>
    /// Overrides need to call this base to keep the optional win fanfare.
    /// </summary>
    protected virtual void OnSuccessEnter()
    {
        if (this.playWinFanafareSFX)
        {
            Singleton<SoundManager>.Instance.PlaySound2D(Singleton<ApplicationManager>.Instance.SmallWinFanfare);
        }
    }

    protected virtual void OnInProgressEnter()
    {
        // Nothing by default
    }

    protected virtual void OnInProgressExit()
    {
        // Nothing by default
    }

    protected virtual void OnPlayingEnter()
    {
        // Nothing by default
    }

    protected virtual void OnPlayingUpdate()
    {
        // Nothing by default
    }

    /// <summary>
    /// A limit of zero or less turns timing off; the timer is only started on entering Playing, so
    /// this must run before then.
    /// </summary>
    protected void SetTimeLimit (float timeLimit)
    {
        this.isTimedEncounter = timeLimit > 0f;
        this.durationInSeconds = timeLimit;
    }

    private void SetRewardEnabled(bool enabled)
    {
        if (this.rewardToActivate != null)
        {
            this.rewardToActivate.SetActive(enabled);
        }
    }

    /// <summary>
    /// The timers, counters and listeners exist before the state machine is instantiated for this
    /// user.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        this.timers = new TimerSet(this);
        this.timeSinces = new TimeSinceSet();
        this.NotificationListeners = new NotificationListeners();

        StateMachine.Instantiate(this);
    }

    protected override void LateInitialize()
    {
        // Sending InitializationCompleted last means a remembered Begin is acted on only after the
        // reward is hidden and the derived hook has run.
        base.LateInitialize();

        this.SetRewardEnabled(false);

        this.OnLateInitialize();

        this.SendMsg(new CommonMessages.InitializationCompleted());
    }

    /// <summary>
    /// Timers and counters advance before the Update message is sent, so this frame's elapsed time
    /// is counted before the success and failure checks.
    /// </summary>
    protected void Update()
    {
        this.Timers.Update(Time.deltaTime);
        this.TimeSinces.Update(Time.deltaTime);

        this.SendMsg(new CommonMessages.Update()
        {
            DeltaTime = Time.deltaTime,
        });
    }
}
