/*
 * Drives a door through a message-driven state machine. Initialize holds until initialization
 * completes, recording any Open or Close requests as the starting state, then enters Opened or
 * Closed. Closed picks ClosedLocked or ClosedUnlocked from IsLocked, and Unlock takes a locked
 * door through Unlocking. Open, Close and their Immediately forms then move the door between
 * Opening, Opened, Closing and Closed, toggling IsOpen and the collider and firing the Opening,
 * Opened and Closed events on entry. hasBeenUnlocked and requiredKeys are shared between the lock
 * properties and the lock states.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine.Events;

/// <summary>
/// Script for doors that handles functionality surround opening, closing, and unlocking.
/// </summary>
public partial class Door : WorldObject
{
    /// <summary>
    /// Chooses the state Initialize moves to once initialization completes; AlwaysStayOpen
    /// overrides Closed.
    /// </summary>
    public enum StartState
    {
        Open,
        Closed
    }

    /// <summary>
    /// Keys locks only while requiredKeys is non-empty and the door has not been unlocked. Manual
    /// locks until an Unlock is handled in ClosedLocked. None stays unlocked unless
    /// LockForManualUnlock switches the mode to Manual.
    /// </summary>
    private enum LockingMode
    {
        None,
        Keys,
        Manual
    }

    /// <summary>
    /// Ids passed to HasAnim and PlayAnim. Most are checked with HasAnim before playing, so a door
    /// can leave them out, but Locked and Unlocking are played without a check.
    /// </summary>
    protected enum AnimID
    {
        Closed,
        Open,
        Opening,
        Closing,
        Locked,
        Unlocking,
        OpeningWithHero,
        ClosingWithHero,
    }

    [Header("Door")]
    [SerializeField]
    [BackingFieldTooltip]
    private Door.StartState startingState;

    [SerializeField]
    [BackingFieldTooltip]
    private LockingMode startingLock = LockingMode.None;

    /// <summary>
    /// Shown in the inspector only when startingLock is Keys. It is replaced with an empty array on
    /// unlock, so IsLockedWithKeys stays false afterwards.
    /// </summary>
    [SerializeField]
    [ConditionalShow("startingLock", false, (int)LockingMode.Keys)]
    private DungeonKey[] requiredKeys;

    [SerializeField]
    [Tooltip("If flagged, door will automatically open after being unlocked.")]
    private bool autoOpenAfterUnlocking;

    [SerializeField]
    [BackingFieldTooltip]
    private bool closeAfterUserEntersDoor;

    [SerializeField]
    [BackingFieldTooltip]
    private bool closeAfterUserLeavesDoor;

    [SerializeField]
    [BackingFieldTooltip]
    private Collider2D doorCollider;

    [SerializeField]
    [BackingFieldTooltip]
    private bool alwaysStayOpen;

    /// <summary>
    /// When set, Opening leaves IsOpen and the collider as they were, and the door only reads as
    /// open once Opened is entered.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private bool treatOpeningAsStillClosed;

    /// <summary>
    /// When set, Closing leaves IsOpen and the collider as they were, and the door only reads as
    /// shut once Closed is entered.
    /// </summary>
    [SerializeField]
    [BackingFieldTooltip]
    private bool treatClosingAsStillOpen;

    /// <summary>
    /// These three events are reached through the Opening, Opened and Closed properties, which
    /// create an empty event on first access so the states can Invoke them without a null check.
    /// </summary>
    [SerializeField]
    private UnityEvent opening;
    [SerializeField]
    private UnityEvent opened;
    [SerializeField]
    private UnityEvent closed;

    /// <summary>
    /// Set by the Unlock handler in ClosedLocked and cleared by Initialize and LockForManualUnlock.
    /// Both lock properties report unlocked while it is true.
    /// </summary>
    private bool hasBeenUnlocked;
    /// <summary>
    /// Records an Open received while Unlocking, so the door opens once the unlock animation
    /// completes instead of dropping the request.
    /// </summary>
    private bool isOpenQueuedDuringUnlock;

    public bool CloseAfterUserEntersDoor
    {
        get { return this.closeAfterUserEntersDoor; }
        set { this.closeAfterUserEntersDoor = value; }
    }

    public bool CloseAfterUserLeavesDoor
    {
        // Reads true if either the serialized setting or the runtime override is set. The setter
        // changes only the serialized setting.
        get { return this.closeAfterUserLeavesDoor || this.ForceCloseAfterUserLeavesDoor; }
        set { this.closeAfterUserLeavesDoor = value; }
    }

    // For the game to force a door to close after the user leaves, but don't change the user-settting.
    public bool ForceCloseAfterUserLeavesDoor
    { 
        private get; 
        set; 
    }

    public bool IsLocked
    {
        get 
        {
            // For example, Manual mode with hasBeenUnlocked false is locked whatever requiredKeys
            // holds. Keys mode with an empty array is not locked.
            return this.IsLockedWithKeys || 
                (this.startingLock == LockingMode.Manual && !this.hasBeenUnlocked);
        }
    }

    public bool IsLockedWithKeys
    {
        get 
        {
            // Null and empty key arrays both count as unlocked. The null test reads RequiredKeys,
            // which returns the same field the length test reads.
            return 
                !this.hasBeenUnlocked && 
                this.startingLock == LockingMode.Keys && 
                this.RequiredKeys != null && this.requiredKeys.Length != 0;
        }
    }

    public bool AlwaysStayOpen
    { 
        get { return this.alwaysStayOpen; }
    }

    public DungeonKey[] RequiredKeys 
    { 
        get { return this.requiredKeys; } 
    }

    /// <summary>
    /// Becomes true on entering Opened, or on entering Opening unless treatOpeningAsStillClosed is
    /// set. Becomes false on entering Closed, or on entering Closing unless treatClosingAsStillOpen
    /// is set.
    /// </summary>
    public bool IsOpen 
    { 
        get; 
        private set; 
    }

    public bool IsOpening 
    { 
        get; 
        private set; 
    }

    public bool IsClosing 
    { 
        get; 
        private set; 
    }

    /// <summary>
    /// Set from outside. Opening and Closing read it on entry to choose the WithHero animations
    /// when the door has them.
    /// </summary>
    public bool IsInUseByHero
    { 
        get; 
        set; 
    }
        
    public UnityEvent Opened
    {
        get
        {
            if (this.opened == null)
            {
                this.opened = new UnityEvent();
            }
            return this.opened;
        }
    }

    public UnityEvent Closed
    {
        get
        {
            if (this.closed == null)
            {
                this.closed = new UnityEvent();
            }
            return this.closed;
        }
    }

    public UnityEvent Opening
    {
        get
        {
            if (this.opening == null)
            {
                this.opening = new UnityEvent();
            }
            return this.opening;
        }
    }

    public Collider2D DoorCollider
    {
        get { return this.doorCollider; }
        set { this.doorCollider = value; }
    }

    private StartState StartingState
    {
        get { return this.startingState; }
        set { this.startingState = value; }
    }

    /// <summary>
    /// Reads false and ignores writes when no collider is assigned, so the states can toggle it on
    /// a door without a collider.
    /// </summary>
    private bool CollisionEnabled 
    { 
        get
        {
            if (this.DoorCollider == null)
            {
                return false;
            }

            return this.DoorCollider.enabled;
        }

        set
        {
            if (this.DoorCollider != null)
            {
                this.DoorCollider.enabled = value;
            }
        }
    }

    /// <summary>
    /// These buttons send the same messages gameplay code sends, so each one is handled by whatever
    /// state the door is currently in.
    /// </summary>
    [BitStrap.Button]
    public void DebugSendOpenMessage()
    {
        this.SendMsg(new Door.Messages.Open());
    }

    [BitStrap.Button]
    public void DebugSendCloseMessage()
    {
        this.SendMsg(new Door.Messages.Close());
    }

    [BitStrap.Button]
    public void DebugSendUnlockMessage()
    {
        this.SendMsg(new Door.Messages.Unlock());
    }

    /// <summary>
    /// Resets the unlock so the lock properties read from startingLock and requiredKeys again. A
    /// key array emptied by an earlier unlock stays empty.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        this.hasBeenUnlocked = false;
    }

    protected class DoorStateMachine : StateMachine
    {
        /// <summary>
        /// Initial state. It only collects Open and Close requests until initialization completes,
        /// then enters Opened or Closed.
        /// </summary>
        [State.InitialState]
        protected class Initialize : State
        {
            private static new void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // Passes the message on before leaving Initialize.
                StateMachine.StateNextHandler(instance, ref msg);

                Door user = (Door)instance.User;
                // If we always want the door open
                if (user.StartingState == StartState.Open || user.AlwaysStayOpen)
                {
                    StateMachine.ChangeState<Opened>(instance);
                }
                else
                {
                    // default to closed since that's the general case.
                    StateMachine.ChangeState<Closed>(instance);
                }
            }
                
            /// <summary>
            /// Open and Close requests that arrive before initialization completes are not dropped.
            /// Each one overwrites the starting state, so the last request wins. The Immediately
            /// variants are treated the same as the animated ones.
            /// </summary>
            private static new void Handle(StateMachine.Instance instance, Messages.Open msg)
            {
                Door user = (Door)instance.User;
                user.StartingState = StartState.Open;
            }

            private static new void Handle(StateMachine.Instance instance, Messages.OpenImmediately msg)
            {
                Door user = (Door)instance.User;
                user.StartingState = StartState.Open;
            }

            private static new void Handle(StateMachine.Instance instance, Messages.Close msg)
            {
                Door user = (Door)instance.User;
                user.StartingState = StartState.Closed;
            }

            private static new void Handle(StateMachine.Instance instance, Messages.CloseImmediately msg)
            {
                Door user = (Door)instance.User;
                user.StartingState = StartState.Closed;
            }
        }

        /// <summary>
        /// Parent state. Entering it marks the door shut, enables collision, fires Closed and then
        /// picks a locked or unlocked sub state. OpenImmediately jumps from here straight to
        /// Opened.
        /// </summary>
        protected class Closed : State
        {
            #region Closed Sub States
            protected class ClosedUnlocked : State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    Door user = (Door)instance.User;
                    // The Closed animation is optional.
                    if (user.HasAnim(AnimID.Closed))
                    {
                        user.PlayAnim(AnimID.Closed);
                    }
                }

                private static new void Handle(StateMachine.Instance instance, Messages.Open msg)
                {
                    // Starts the animated opening directly, without passing through Closed again.
                    StateMachine.ChangeState<Opening>(instance);
                }

                private static new void Handle(StateMachine.Instance instance, Messages.LockForManualUnlock msg)
                {
                    // Lets the machine-level handler set Manual mode and clear hasBeenUnlocked
                    // before ClosedLocked is entered.
                    StateMachine.StateNextHandler(instance, ref msg);
                    StateMachine.ChangeState<ClosedLocked>(instance);
                }
            }

            /// <summary>
            /// Reached from Closed entry when IsLocked is true, or by relocking. Open is ignored
            /// here, and Unlock starts the unlock.
            /// </summary>
            protected class ClosedLocked : State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    Door user = (Door)instance.User;
                    user.PlayAnim(AnimID.Locked);
                }

                private static new void Handle(StateMachine.Instance instance, Messages.Unlock msg)
                {
                    Door user = (Door)instance.User;
                    // Marks the door unlocked and empties the key list, so both lock checks read
                    // false from now on, including the next time Closed is entered, until
                    // LockForManualUnlock relocks it.
                    user.hasBeenUnlocked = true;
                    user.requiredKeys = new DungeonKey[0];
                    StateMachine.ChangeState<Unlocking>(instance);
                }

                private static new void Handle(StateMachine.Instance instance, Messages.Open msg)
                {
                    Door user = (Door)instance.User;
                    string log = string.Format(
                        "Trying to open a locked door [{0}]. Ignoring for now.",
                        user.gameObject.name);
                }
            }

            /// <summary>
            /// Plays the unlock animation and waits for AnimationCompleted. An Open received in the
            /// meantime is remembered rather than acted on.
            /// </summary>
            protected class Unlocking : State
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    Door user = (Door)instance.User;
                    user.PlayAnim(AnimID.Unlocking);
                    // Cleared on every entry, so an Open from an earlier unlock does not carry
                    // over.
                    user.isOpenQueuedDuringUnlock = false;
                }

                private static new void Handle(StateMachine.Instance instance, Messages.Open msg)
                {
                    Door user = (Door)instance.User;
                    user.isOpenQueuedDuringUnlock = true;
                }

                private static new void Handle(StateMachine.Instance instance, Messages.LockForManualUnlock msg)
                {
                    // Relocking mid-unlock returns to ClosedLocked and clears the unlock.
                    StateMachine.StateNextHandler(instance, ref msg);
                    StateMachine.ChangeState<ClosedLocked>(instance);
                }

                private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    Door user = (Door)instance.User;
                    // For example, with autoOpenAfterUnlocking false and one Open received during
                    // the animation, the door still goes to Opening. With neither set, it settles
                    // in ClosedUnlocked.
                    if (user.autoOpenAfterUnlocking || user.isOpenQueuedDuringUnlock)
                    {
                        StateMachine.ChangeState<Opening>(instance);
                    }
                    else
                    {
                        StateMachine.ChangeState<ClosedUnlocked>(instance);
                    }
                }
            }
            #endregion
            
            /// <summary>
            /// Closing and CloseImmediately also lead here, so the lock is re-evaluated every time
            /// the door shuts. A lock set while the door was open takes effect at this point, after
            /// the Closed event has fired.
            /// </summary>
            private static new void Enter(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsOpen = false;
                user.CollisionEnabled = true;
                user.Closed.Invoke();

                if (user.IsLocked)
                {
                    StateMachine.ChangeState<DoorStateMachine.Closed.ClosedLocked>(instance);
                }
                else
                {
                    StateMachine.ChangeState<DoorStateMachine.Closed.ClosedUnlocked>(instance);
                }
            }
            /// <summary>
            /// Skips Opening, so neither the Opening event nor the opening animation runs.
            /// </summary>
            private static new void Handle(StateMachine.Instance instance, Messages.OpenImmediately msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Opened>(instance);
            }
        }
    
        /// <summary>
        /// Animated opening. When no suitable opening animation exists, it moves straight on to
        /// Opened from inside Enter.
        /// </summary>
        protected class Opening : State
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsOpening = true;
                user.Opening.Invoke();

                if (!user.treatOpeningAsStillClosed)
                {
                    // Mark this door as unblocked.
                    user.IsOpen = true;
                    user.CollisionEnabled = false;
                }

                // Play the correct visual animation, if available
                if (user.IsInUseByHero && user.HasAnim(AnimID.OpeningWithHero))
                {
                    user.PlayAnim(AnimID.OpeningWithHero);
                }
                else if (user.HasAnim(AnimID.Opening))
                {
                    user.PlayAnim(AnimID.Opening);
                }

                // Otherwise just show as open
                else
                {
                    StateMachine.ChangeState<DoorStateMachine.Opened>(instance);
                }
            }

            /// <summary>
            /// Clears IsOpening however the state is left, including the immediate jump to Opened
            /// from Enter.
            /// </summary>
            private static new void Exit(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsOpening = false;
            }

            private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Opened>(instance);
            }

            /// <summary>
            /// A Close during the animation reverses into Closing. AlwaysStayOpen is checked only
            /// in Opened, not here.
            /// </summary>
            private static new void Handle(StateMachine.Instance instance, Messages.Close msg)
            {
                StateMachine.ChangeState<Closing>(instance);
            }

            private static new void Handle(StateMachine.Instance instance, Messages.OpenImmediately msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Opened>(instance);
            }

            private static new void Handle(StateMachine.Instance instance, Messages.CloseImmediately msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Closed>(instance);
            }
        }

        /// <summary>
        /// Sets IsOpen and disables collision again, because Opening may have left both in their
        /// closed values.
        /// </summary>
        protected class Opened : State
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsOpen = true;
                user.CollisionEnabled = false;

                if (user.HasAnim(AnimID.Open))
                {
                    user.PlayAnim(AnimID.Open);
                }

                user.Opened.Invoke();
            }

            private static new void Handle(StateMachine.Instance instance, Messages.Close msg)
            {
                Door user = (Door)instance.User;

                // AlwaysStayOpen makes Opened ignore both Close messages. A door that is still in
                // Opening or Closing can nevertheless move on to Closed.
                if (user.AlwaysStayOpen)
                {
                    return;
                }

                StateMachine.ChangeState<Closing>(instance);
            }

            private static new void Handle(StateMachine.Instance instance, Messages.CloseImmediately msg)
            {
                Door user = (Door)instance.User;

                if (user.AlwaysStayOpen)
                {
                    return;
                }

                StateMachine.ChangeState<Closed>(instance);
            }
        }
        
        /// <summary>
        /// Mirror of Opening. When no suitable closing animation exists, it moves straight on to
        /// Closed from inside Enter, which then runs the lock check.
        /// </summary>
        protected class Closing : State
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsClosing = true;

                if (!user.treatClosingAsStillOpen)
                {
                    // Mark this door as blocked again
                    user.IsOpen = false;
                    user.CollisionEnabled = true;
                }

                // Play the correct visual animation, if available
                if (user.IsInUseByHero && user.HasAnim(AnimID.ClosingWithHero))
                {
                    user.PlayAnim(AnimID.ClosingWithHero);
                }
                else if (user.HasAnim(AnimID.Closing))
                {
                    user.PlayAnim(AnimID.Closing);
                }

                // Otherwise just show as closed
                else
                {
                    StateMachine.ChangeState<DoorStateMachine.Closed>(instance);
                }
            }

            /// <summary>
            /// Clears IsClosing however the state is left, including the immediate jump to Closed
            /// from Enter.
            /// </summary>
            private static new void Exit(StateMachine.Instance instance)
            {
                Door user = (Door)instance.User;
                user.IsClosing = false;
            }

            private static new void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Closed>(instance);
            }

            /// <summary>
            /// An Open during the closing animation reverses into Opening without passing through
            /// Closed, so no lock check runs.
            /// </summary>
            private static new void Handle(StateMachine.Instance instance, Messages.Open msg)
            {
                StateMachine.ChangeState<Opening>(instance);
            }

            private static new void Handle(StateMachine.Instance instance, Messages.OpenImmediately msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Opened>(instance);
            }

            private static new void Handle(StateMachine.Instance instance, Messages.CloseImmediately msg)
            {
                StateMachine.ChangeState<DoorStateMachine.Closed>(instance);
            }
        }
        
        /// <summary>
        /// Fallback for Unlock in any state that does not handle it. The door's state is left
        /// unchanged.
        /// </summary>
        private static new void Handle(StateMachine.Instance instance, Messages.Unlock msg)
        {
            Door user = (Door)instance.User;
            string log = string.Format(
                             "Trying to Unlock a door [{0}] from a state [{1}] that doesn't handle being unlocked.",
                             user,
                             instance.CurrentStateName);
        }

        /// <summary>
        /// Sets the manual lock mode and clears any earlier unlock; ClosedUnlocked and Unlocking pass
        /// the message on here before relocking. Elsewhere the lock is applied the next time Closed
        /// is entered and reads IsLocked.
        /// </summary>
        private static new void Handle(StateMachine.Instance instance, Messages.LockForManualUnlock msg)
        {
            Door user = (Door)instance.User;
            user.startingLock = LockingMode.Manual;
            user.hasBeenUnlocked = false;
        }
    }
}
