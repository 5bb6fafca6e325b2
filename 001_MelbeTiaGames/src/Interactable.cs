/*
 * Base Unity component for objects that an InteractableUser can take over and use, with an
 * optional walk to an approach node first and optional currency and reward checks through the
 * user's InventoryUser. Usage runs through a nested state machine: Initialize, then AwaitingUsers,
 * then InUse, which steps through Approaching, DelayBeforeUse and UseInteractable before it
 * returns to AwaitingUsers. Initialize in Awake creates the timers and the machine, and
 * LateInitialize sends InitializationCompleted to leave the initial state. Update and FixedUpdate
 * tick the timers and forward per-frame messages through SendMsg, so the current state drives all
 * movement and use. Subclasses supply IsUsable and IsInstantUse and hook in through the OnEnter,
 * OnUpdate and OnExit use methods.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;

/// <summary>
/// Base Interactable that handles communication and behavior with InteractableUsers.
/// Interactables are objects that can be "used" by users, and may require the user to approach before using.
/// Interactables are often items that can be unlocked for the player's use as upgrades.
/// They may cost a currency and/or require a reward to be unlocked for the user.
///
/// This class has an internal StateMachine controlling usage of the interactable.
/// This class has a companion component: InteractableUser, which will have an Interactable as its CurrentUser.
/// </summary>
public abstract partial class Interactable : RBMonoBehaviour, IStateMachineUser, IMessageReceiver
{
    #region
    /// <summary>
    /// Timer keys for Timers. The ApproachTimeout timer starts when Approaching begins and stops
    /// when it exits. If it completes first, the TimerCompleted message with this id forces the
    /// move to DelayBeforeUse.
    /// </summary>
    protected static class TimerIDs
    {
        public const string ApproachTimeout = "ApproachTimeout";
    }
    /// <summary>
    /// Key for TimeSinces. ApproachStarted is reset to 0 on entering Approaching, advanced every
    /// Update, and compared with MinimumApproachTime once the user reaches the node.
    /// </summary>
    protected static class TimeSince
    {
        public const string ApproachStarted = "ApproachStarted";
    }
    #endregion
    // Inspector Fields
    [Header("Interactable Config")]
    [SerializeField, BackingFieldTooltip]
    private int priority;
    /// <summary>
    /// Bundle of icon, name and description for display. DisplayInfo builds a fresh one from the
    /// separate serialized fields on each read.
    /// </summary>
    [System.Serializable]
    public struct DisplayInformation
    {
        [SerializeField, BackingFieldTooltip]
        private Sprite icon;
        [SerializeField, BackingFieldTooltip]
        private GameStringInfo name;
        [SerializeField, BackingFieldTooltip]
        private GameStringInfo description;

        public DisplayInformation(Sprite icon, GameStringInfo name, GameStringInfo description)
        {
            this.icon = icon;
            this.name = name;
            this.description = description;
        }

        public Sprite Icon { get { return this.icon; } }
        public GameStringInfo Name { get { return this.name; } }
        public GameStringInfo Description { get { return this.description; } }
    }
    [SerializeField, BackingFieldTooltip]
    private Sprite displaySprite;
    [SerializeField, BackingFieldTooltip]
    private GameStringInfo displayName;
    [SerializeField, BackingFieldTooltip]
    private GameStringInfo displayDescription;
    [SerializeField, BackingFieldTooltip]
    private GameStringInfo interactPrompt;
    [SerializeField, BackingFieldTooltip]
    private CurrencyAmount interactCost;
    /// <summary>
    /// Only IsUserEligible reads this, through HasReward; nothing in this class removes it from the
    /// inventory.
    /// </summary>
    [SerializeField, Tooltip("Reward that's required in order to use this interactable. *NOT* consumed by default on use.")]
    private Reward requiredReward;
    /// <summary>
    /// When set, UserCanPayCost returns false for any interactable that has a cost.
    /// </summary>
    [SerializeField, BackingFieldTooltip]
    private bool isUnpurchasable = false;
    /// <summary>
    /// When null, Approaching moves straight to DelayBeforeUse without walking the user.
    /// </summary>
    [SerializeField, BackingFieldTooltip]
    private Node approachNode;
    [SerializeField, Tooltip("Trigger that InteractableUsers will look for to find nearby interactables.")]
    private Collider2D interactTrigger;
    [SerializeField, BackingFieldTooltip]
    private bool requiresLOS;
    [SerializeField, Tooltip("SoundEffect to play when this interactable is used.")]
    private SoundEffect interactSFX;
    [SerializeField, BackingFieldTooltip]
    private bool useOnTouch;
    /// <summary>
    /// Shown only while useOnTouch is off; OnValidate clears it if both end up set.
    /// </summary>
    [SerializeField, ConditionalShow("useOnTouch", false), BackingFieldTooltip]
    private bool hideOutlineForManualUse;
    [SerializeField, ConditionalShow("hideOutlineForManualUse"), Tooltip("The renderer for the main object body.")]
    private SpriteRenderer bodySpriteRenderer;
    [SerializeField, ConditionalShow("hideOutlineForManualUse"), Tooltip("The material to apply to sprite renderers of the interactable.")]
    private Material spriteMaterial;
    [SerializeField, Tooltip("Called when a user approaches this interact. They are confirmed as the user.")]
    private UnityEvent approachBegun;
    [SerializeField, Tooltip("Called immediately after a user enters Use state for this interactable")]
    private UnityEvent interactUseBegun;
    [SerializeField, Tooltip("Called immediately as a user exits Use state for this interactable")]
    private UnityEvent interactUseEnded;
    [SerializeField, Tooltip("Called immediately after this interactable's user is released.")]
    private UnityEvent interactUserReleased;

    // Private declarations
    private Color originalOutlineColor;
    /// <summary>
    /// User whose request is waiting to be taken. Initialize and AwaitingUsers set it, and InUse
    /// Enter moves it into CurrentUser and clears it.
    /// </summary>
    private InteractableUser requestingUser;
    /// <summary>
    /// Set when InUse is entered and cleared when it exits; IsAvailable is true only while it is
    /// null.
    /// </summary>
    private InteractableUser currentUser;
    /// <summary>
    /// Set in OnDestroy after the outline is hidden, so any later SetOutlineVisible call does
    /// nothing.
    /// </summary>
    private bool isDying;


    // Public Properties
    public int Priority
    {
        get
        {
            return this.priority;
        }
    }
    // Implementation of IStateMachineUser
    public StateMachine.Instance StateMachineInstance { get; set; }

    // Is Usable
    public abstract bool IsUsable();

    // Is Available
    public bool IsAvailable { get { return currentUser == null; } }

    // Requires LOS
    public bool RequiresLOS { get { return this.requiresLOS; } }

    // Use on Touch
    public bool UseOnTouch { get { return this.useOnTouch; } protected set { this.useOnTouch = value; } }

    // Hide Outline
    public bool HideOutline
    {
        get
        {
            // True only when the flag is set and useOnTouch is off; for example, both true gives
            // false.
            return this.hideOutlineForManualUse && !this.useOnTouch;
        }
    }
    /// <summary>
    /// When true, UseInteractable sends the machine back to AwaitingUsers from its own Enter, so
    /// the exit hooks run right after the enter hooks.
    /// </summary>
    protected abstract bool IsInstantUse { get; }

    // Interact Prompt
    public GameStringInfo InteractPrompt { get { return this.interactPrompt; } protected set { interactPrompt = value; } }

    // Display Name
    public GameStringInfo DisplayName { get { return this.displayName; } set { this.displayName = value; } }

    // Cost
    public bool HasCost { get { return this.InteractCost != null && this.InteractCost.Amount > 0; } }
    public CurrencyAmount InteractCost { get { return this.interactCost; } set { this.interactCost = value; } }

    // DisplayInfo
    public virtual DisplayInformation DisplayInfo
    {
        get
        {
            // A new struct on each read, so changes to the backing fields show up on the next
            // read.
            return new DisplayInformation(this.displaySprite, this.displayName, this.displayDescription);
        }
    }

    // Trigger
    public Collider2D InteractTrigger
    {
        get
        {
            return this.interactTrigger;
        }
        protected set
        {
            this.interactTrigger = value;
        }
    }
    public UnityEvent InteractUseBegun { get { return this.interactUseBegun; } }
    public UnityEvent InteractUseEnded { get { return this.interactUseEnded; } }
    public UnityEvent InteractUserReleased { get { return this.interactUserReleased; } }

    /// <summary>
    /// Created in Initialize and advanced in Update before the Update message is sent.
    /// </summary>
    protected TimerSet Timers { get; private set; }
    protected TimeSinceSet TimeSinces { get; private set; }

    protected InteractableUser CurrentUser
    {
        get
        {
            return this.currentUser;
        }
        set
        {
            this.currentUser = value;
        }
    }
    protected Node ApproachNode
    {
        get
        {
            return this.approachNode;
        }
        set
        {
            this.approachNode = value;
        }
    }
    /// <summary>
    /// Seconds that Approaching waits for the user to reach the node before it forces the move to
    /// DelayBeforeUse; it is ticked by Time.deltaTime.
    /// </summary>
    private float approachTimeout = 1f;
    protected float ApproachTimeout
    {
        get
        {
            return this.approachTimeout;
        }
        set
        {
            this.approachTimeout = value;
        }
    }

    protected bool IsUnpurchasable { get { return this.isUnpurchasable; } set { this.isUnpurchasable = value; } }

    // Minimum time that the user should be approaching the Node before they are considered approaching and using the interactable.
    protected float MinimumApproachTime { get; set; }

    protected UnityEvent ApproachBegun { get { return this.approachBegun; } }

    // Sends a message from the outside world to this.
    public virtual void SendMsg<T>(T msg) where T : struct
    {
        // Lifecycle and per-frame messages from this class all pass through here to the state
        // machine, where the current state's Handle method for that message type receives them.
        this.StateMachineInstance.SendMsg<T>(msg);
    }

    // Determines whether a user is eligible to use this interactable.
    // Final determination for whether a user may use this is determined when this.HasCost && !this.UserCanPayCost()
    // For example, a user may have no Rewards to use this, unless he pays its cost.
    public virtual bool IsUserEligible(InteractableUser user)
    {
        // An inventory is needed only when there is a cost or a required reward. With neither, any
        // user is eligible, even one with no InventoryUser. A cost alone does not make a user
        // ineligible: with a cost of 5 and no reward, a user holding 0 currency still passes, and
        // affordability is left to UserCanPayCost.
        if (this.HasCost || this.requiredReward != null)
        {
            var invUser = user.GetComponent<InventoryUser>();
            if (invUser == null)
            {
                return false;
            }

            if (this.requiredReward != null)
            {
                if (!invUser.Inventory.HasReward(this.requiredReward))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Sets the InteractTrigger active or inactive.
    /// This does prevent the Interactable from being found, but does not affect an active user.
    /// </summary>
    public void SetInteractTriggerEnabled(bool isEnabled)
    {
        this.InteractTrigger.enabled = isEnabled;
    }

    /// <summary>
    /// Sets the Interactable's body's outline visibility.
    /// </summary>
    public void SetOutlineVisible(bool visible)
    {
        // Skipped while dying; OnDestroy hides the outline before it sets isDying.
        if (this.isDying)
        {
            return;
        }

        if (this.bodySpriteRenderer == null)
        {
            return;
        }

        Color newColor;
        // Showing restores the color captured in ApplyInteractableMaterialToSprites, and hiding
        // sets it to fully transparent.
        if (visible)
        {
            newColor = this.originalOutlineColor;
        }
        else
        {
            newColor = Color.clear;
        }
        this.bodySpriteRenderer.material.SetColor("_OutlineColor", newColor);
    }

    /// <summary>
    /// Returns whether a passed user can afford to pay cost to use this interactible.
    /// </summary>
    public bool UserCanPayCost(InteractableUser user)
    {
        // With no cost the user can always pay, even if the interactable is marked unpurchasable.
        if (!this.HasCost)
        {
            return true;
        }

        // If this. is unpurchasable, return false to that the UI treats this as unpurchasable instead of unaffordable
        if (this.isUnpurchasable)
        {
            return false;
        }

        var invUser = user.GetComponent<InventoryUser>();
        if (invUser == null)
        {
            return false;
        }

        // An equal balance is enough: a cost of 10 with 10 held returns true, and 9 held returns
        // false.
        return invUser.Inventory.GetAmountOfCurrency(this.InteractCost.Currency) >= this.InteractCost.Amount;
    }

    /// <summary>
    /// Virtual method to be implemented by child classes.
    /// Implementing classes should begin their use behavior here.
    /// This method is called when the user has entered the Use state.
    /// </summary>
    protected virtual void OnEnterUseInteractable() { }

    /// <summary>
    /// Virtual method to be implemented by child classes.
    /// Implementing classes should end their use behavior here.
    /// </summary>
    protected virtual void OnExitUseInteractable() { }

    /// <summary>
    /// Virtual method to be implemented by child classes for optional update state
    /// </summary>
    protected virtual void OnUpdateUseInteractable() { }

    /// <summary>
    /// Called when the Inspector is Reset. Auto-assigns trigger, if possible.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        // The first trigger collider found among this object and its active children becomes the
        // interact trigger. The pooled list is returned to ListPool afterwards.
        var triggers = this.GetComponentsInChildrenPooled<Collider2D>(false);
        foreach (var c in triggers)
        {
            if (c.isTrigger)
            {
                this.InteractTrigger = c;
                break;
            }
        }

        ListPool.Free(triggers);
    }

    /// <summary>
    /// Internal Initialize method called in Awake after the RBBehvaior pattern.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        // Timers and TimeSinces are created before the state machine so that states can use them
        // from their first message.
        this.Timers = new TimerSet(this);
        this.TimeSinces = new TimeSinceSet();

        // StateMachine
        StateMachine.Instantiate(this);
    }

    // LateInitialize the State Machine after InteractTrigger initialization, which is set in Start.
    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Moves the trigger onto the Trigger layer, where users look for nearby interactables.
        if (this.InteractTrigger != null)
        {
            this.InteractTrigger.gameObject.layer = (int)Layer.Trigger;
        }

        // Swaps in the outline material and hides the outline only for manually used interactables
        // that hide it.
        if (this.HideOutline)
        {
            this.ApplyInteractableMaterialToSprites();
        }

        // The Initialize state answers this by moving to AwaitingUsers, which replays any
        // StartUsing request that arrived earlier.
        this.SendMsg(new CommonMessages.InitializationCompleted());
    }


    protected void Update()
    {
        // Elapsed times and timers advance before the Update message, so states read values for
        // the current frame.
        this.TimeSinces.Update(Time.deltaTime);
        this.Timers.Update(Time.deltaTime);
        // The Update message reaches DelayBeforeUse, UseInteractable, and the machine-level
        // handler that hides the outline.
        this.SendMsg(new CommonMessages.Update
        {
            DeltaTime = Time.deltaTime
        });
    }

    protected void FixedUpdate()
    {
        // FixedUpdate drives the Approaching state's distance checks and walking.
        this.SendMsg(new CommonMessages.FixedUpdate());
    }

    /// <summary>
    /// Cleanup before Destroy
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The outline must be hidden before isDying is set, because SetOutlineVisible returns
        // early once it is true.
        this.SetOutlineVisible(false);
        this.isDying = true;
    }

    protected virtual void OnValidate()
    {
        // Keeps the two options exclusive: using on touch wins and hiding the outline is turned
        // off.
        if (this.useOnTouch && this.hideOutlineForManualUse)
        {
            this.hideOutlineForManualUse = false;
        }
    }

    /// <summary>
    /// Walks user towards target node until the user reaches it.
    /// </summary>
    protected void WalkUserTowardsNode(Node node)
    {
        Fighter user = this.CurrentUser.Fighter;
        user.IsForcedToWalk = true;

        // Movement runs along the ground-plane vector from the user's root to the node, and the
        // user both faces and moves along its direction.
        var movementVector = (node.TopDownPosition - user.Root.TopDownPosition).GameSpaceXY;
        var movementDir = movementVector.normalized;
        user.WantsTo.FaceDirection = movementDir;
        user.WantsTo.MoveDirection = movementDir;
        float distance = movementVector.magnitude;
        const float upperMoveLimit = 16f;
        // Throttle scales with distance between 5 and 16 units and is clamped: 5 or less gives
        // 0.25, 16 or more gives 1, and 10.5 gives a blend of 0.5, so a throttle of 0.625.
        float gradPos = Mathf.InverseLerp(5f, upperMoveLimit, distance);
        user.WantsTo.MoveThrottle = Mathf.Lerp(0.25f, 1f, gradPos);
    }

    /// <summary>
    /// Stops the Interactable's user from walking.
    /// </summary>
    protected void StopWalkingUser()
    {
        Fighter user = this.CurrentUser.Fighter;
        // Clears forced walking and zeroes the throttle but leaves the move and face directions as
        // they were.
        user.IsForcedToWalk = false;
        user.WantsTo.MoveThrottle = 0f;
    }

    /// <summary>
    /// Points the user's facing vector towards the interactable. Will be called when finished approaching the node.
    /// </summary>
    protected void TurnUserToFaceInteractable()
    {
        Fighter user = this.CurrentUser.Fighter;

        TopDown2DVector interactableSpot;

        // The target is the ground point below the root world object's root node. Without a root
        // world object, it falls back to this object's Node position, then to its transform
        // position.
        var owner = this.gameObject.GetRootWorldObject();
        if (owner != null)
        {
            interactableSpot = owner.Root.GetGroundPointBelowNode();
        }
        else
        {
            Node thisNode = this.GetComponent<Node>();
            interactableSpot = thisNode != null ? thisNode.TopDownPosition : new TopDown2DVector(this.transform.position);
        }
        var facingDirection = (interactableSpot - user.Root.TopDownPosition).GameSpaceXY;
        user.WantsTo.FaceDirection = facingDirection.normalized;
    }

    /// <summary>
    /// Return true if user is within X units of node.
    /// </summary>
    protected bool IsUserAtNode(Node node)
    {
        Fighter user = this.CurrentUser.Fighter;

        const float minDistance = 2f;
        Vector3 dirToNode = (node.TopDownPosition - user.Root.TopDownPosition).GameSpaceVector;
        // Compares squared distances against 4 to avoid a square root, so anything within 2 units
        // counts. For example, an offset of (1.5, 1.2) gives 3.69, which is at the node.
        return dirToNode.sqrMagnitude <= Mathf.Pow(minDistance, 2);
    }

    /// <summary>
    /// Subclasses override this to hold the machine in DelayBeforeUse. It is checked on entry and
    /// then on each Update until it returns true.
    /// </summary>
    protected virtual bool IsReadyForUseAfterApproaching()
    {
        return true;
    }

    protected void StopUsing()
    {
        // The message carries CurrentUser, so the InUse handler's user check passes and the
        // machine returns to AwaitingUsers, running the use and release exit hooks.
        this.SendMsg(new Interactable.Messages.StopUsing(this.CurrentUser));
    }

    /// <summary>
    /// Applies the Interactable sprite material to all sprite renders in the interactable.
    /// </summary>
    private void ApplyInteractableMaterialToSprites()
    {
        // Applies only to manually used interactables, and only when both the body renderer and
        // the material are assigned.
        if (!this.UseOnTouch)
        {
            if (this.bodySpriteRenderer == null || this.spriteMaterial == null)
            {
                return;
            }

            this.bodySpriteRenderer.material = this.spriteMaterial;
            // The outline color is read from the newly assigned material before it is cleared, so
            // SetOutlineVisible(true) can restore it later.
            this.originalOutlineColor = this.bodySpriteRenderer.material.GetColor("_OutlineColor");
            this.SetOutlineVisible(false);
        }
    }

    /// <summary>
    /// Removes the cost from the user's inventory if this has a cost.
    /// </summary> 
    public void ChargeUserCost(InteractableUser user)
    {
        // Cost is removed only here. IsUserEligible and UserCanPayCost do not charge.
        if (!this.HasCost)
        {
            return;
        }

        var invUser = user.GetComponent<InventoryUser>();
        invUser.Inventory.RemoveCurrencyAmount(this.InteractCost);
    }
    /// <summary>
    /// Nested classes are the states; Approaching, DelayBeforeUse and UseInteractable are substates
    /// inside InUse. Handlers at this level take messages that a state passes on with
    /// StateNextHandler.
    /// </summary>
    protected class InteractableStateMachine : StateMachine
    {
        private static void Handle(Instance instance, CommonMessages.Update msg)
        {
            // Hides the outline every time an Update message reaches this level.
            var interactable = (Interactable)instance.User;
            interactable.SetOutlineVisible(false);
        }

        [StateMachine.State.InitialState]
        protected class Initialize : State
        {
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // Passes the message on, then leaves the initial state.
                StateNextHandler(instance, ref msg);
                ChangeState<AwaitingUsers>(instance);
            }

            private static void Handle(Instance instance, Interactable.Messages.StartUsing msg)
            {
                Interactable interactable = (Interactable)instance.User;
                string text = string.Format("Interactable [{0}] received Use request in Initial state from user [{1}]. Make sure Interactable has received Start before sending use.", interactable, msg.RequestingUser);
                // The request is only stored here. AwaitingUsers Enter replays it, and a later
                // request in this state overwrites an earlier one.
                interactable.requestingUser = msg.RequestingUser;
            }
        }

        protected class AwaitingUsers : State
        {
            private static void Enter(Instance instance)
            {
                Interactable interactable = (Interactable)instance.User;
                // Replays a request stored while in the Initialize state, or one left set when
                // InUse was entered.
                if (interactable.requestingUser != null)
                {
                    interactable.SendMsg(new Interactable.Messages.StartUsing
                    {
                        RequestingUser = interactable.requestingUser
                    });
                }
            }

            // Start Using with the Interactable
            private static void Handle(Instance instance, Interactable.Messages.StartUsing msg)
            {
                Interactable interactable = (Interactable)instance.User;
                // The user is stored first because InUse Enter reads requestingUser to pick its
                // current user.
                interactable.requestingUser = msg.RequestingUser;
                ChangeState<InUse>(instance);
            }

            // Stop Using with the Interactable
            private static void Handle(Instance instance, Interactable.Messages.StopUsing msg)
            {
                Interactable interactable = (Interactable)instance.User;
            }

        }

        protected class InUse : State
        {
            private static void Enter(Instance instance)
            {
                Interactable interactable = (Interactable)instance.User;
                // CurrentUser is assigned before TakeControl, and requestingUser is cleared so the
                // next AwaitingUsers Enter does not replay it. Only then does the machine move on
                // to Approaching.
                interactable.CurrentUser = interactable.requestingUser;
                interactable.CurrentUser.TakeControl(interactable);
                interactable.requestingUser = null;
                StateMachine.ChangeState<Approaching>(instance);
            }

            private static void Handle(Instance instance, Interactable.Messages.StopUsing msg)
            {
                Interactable interactable = (Interactable)instance.User;
                // Only the current user can stop; a StopUsing from any other user leaves the state
                // unchanged.
                if (msg.RequestingUser == interactable.CurrentUser)
                {
                    ChangeState<AwaitingUsers>(instance);
                }
                else
                {
                    string text = string.Format("Interactable ({0}) Received StopUsing message from a user ({1}) that is not using.", interactable.name, msg.RequestingUser);
                }
            }

            private static void Handle(Instance instance, Interactable.Messages.StartUsing msg)
            {
                // A second StartUsing while in use changes nothing, and the request is not stored
                // for later.
                string text = string.Format("User ({0}) is trying to StartUsing an Interactable [{1}] but interactable is already in use.", msg.RequestingUser, ((Interactable)instance.User).name);
            }

            private static void Exit(Instance instance)
            {
                Interactable interactable = (Interactable)instance.User;

                // Runs on every way out of InUse, whether through StopUsing or an instant use. It
                // releases control and clears the user before the released event fires.
                interactable.CurrentUser.ReleaseControl(interactable);
                interactable.CurrentUser = null;
                if (interactable.InteractUserReleased != null)
                {
                    interactable.InteractUserReleased.Invoke();
                }
            }

            protected class Approaching : State
            {
                private static void Enter(Instance instance)
                {
                    Interactable interactable = (Interactable)instance.User;
                    // Fires before any walking starts, including when there is no approach node.
                    if (interactable.approachBegun != null)
                    {
                        interactable.approachBegun.Invoke();
                    }

                    if (interactable.ApproachNode != null)
                    {
                        interactable.WalkUserTowardsNode(interactable.ApproachNode);
                        // The timeout timer and the approach clock start only when there is a node
                        // to walk to.
                        interactable.Timers.StartTimer(TimerIDs.ApproachTimeout, interactable.ApproachTimeout);
                        interactable.TimeSinces[TimeSince.ApproachStarted] = 0f;
                    }
                    else
                    {
                        // skip approaching if node is null.
                        StateMachine.ChangeState<DelayBeforeUse>(instance);
                    }
                }

                private static void Exit(Instance instance)
                {
                    Interactable interactable = (Interactable)instance.User;
                    // Runs however Approaching ends, whether by arrival or timeout, or when InUse
                    // is left. It stops the timer and the walking, then turns the user toward the
                    // interactable.
                    interactable.Timers.StopTimer(TimerIDs.ApproachTimeout);
                    interactable.StopWalkingUser();

                    // Turn user towards interactable.
                    interactable.TurnUserToFaceInteractable();
                }

                private static void Handle(Instance instance, CommonMessages.FixedUpdate msg)
                {
                    Interactable interactable = (Interactable)instance.User;

                    if (interactable.ApproachNode != null)
                    {
                        // Continuously walk towards the Node. This is safe because the Interactable should be the only actor controlling the Fighter.
                        if (interactable.IsUserAtNode(interactable.ApproachNode))
                        {
                            // Arriving too early makes the user stop and wait, and later
                            // FixedUpdates check again. For example, with a minimum of 0.5 and
                            // arrival at 0.3, the user stands until 0.5 and then use proceeds.
                            if (interactable.TimeSinces[TimeSince.ApproachStarted] >= interactable.MinimumApproachTime)
                            {
                                StateMachine.ChangeState<DelayBeforeUse>(instance);
                            }
                            else
                            {
                                interactable.StopWalkingUser();
                            }
                        }
                        else
                        {
                            // Keep attempting to walk to the node manually until we are there.
                            interactable.WalkUserTowardsNode(interactable.ApproachNode);
                        }
                    }
                }

                private static void Handle(Instance instance, CommonMessages.TimerCompleted timer)
                {
                    // Other timers are passed on to the next handler.
                    if (timer.TimerId == TimerIDs.ApproachTimeout)
                    {
                        Interactable interactable = (Interactable)instance.User;
                        string text = string.Format("Interactable [{0}] advancing to UseInteract due to approach timeout! This should not be expected behavior.", interactable);
                        StateMachine.ChangeState<DelayBeforeUse>(instance);
                    }
                    else
                    {
                        StateNextHandler(instance, ref timer);
                    }
                }
            }

            protected class DelayBeforeUse : State
            {
                private static void Enter(Instance instance)
                {
                    Interactable interactable = (Interactable)instance.User;
                    // Checked on entry so a ready interactable moves on at once. Otherwise the
                    // Update handler polls it.
                    if (interactable.IsReadyForUseAfterApproaching())
                    {
                        ChangeState<UseInteractable>(instance);
                    }
                }

                private static void Handle(Instance instance, CommonMessages.Update msg)
                {
                    Interactable interactable = (Interactable)instance.User;
                    if (interactable.IsReadyForUseAfterApproaching())
                    {
                        ChangeState<UseInteractable>(instance);
                    }
                }
            }

            protected class UseInteractable : State
            {
                private static void Enter(Instance instance)
                {
                    Interactable interactable = (Interactable)instance.User;

                    if (interactable.interactSFX != null)
                    {
                        // The sound is attached to the root node of the owning world object when
                        // there is one, and otherwise played once at this transform's position.
                        var owningObj = interactable.gameObject.GetRootWorldObject();
                        if (owningObj != null)
                        {
                            Singleton<SoundManager>.Instance.PlaySoundOn(interactable.interactSFX, owningObj, NodeID.Root);
                        }
                        else
                        {
                            Singleton<SoundManager>.Instance.PlaySoundAt(interactable.interactSFX, new TopDown2DVector(interactable.transform.position));
                        }
                    }


                    // The subclass hook runs before the serialized UnityEvent listeners.
                    interactable.OnEnterUseInteractable();
                    if (interactable.InteractUseBegun != null)
                    {
                        interactable.InteractUseBegun.Invoke();
                    }

                    // An instant use returns straight to AwaitingUsers, so the exit hooks and the
                    // user release run in the same call.
                    if (interactable.IsInstantUse)
                    {
                        StateMachine.ChangeState<AwaitingUsers>(instance);
                    }
                }

                private static void Exit(Instance instance)
                {
                    Interactable interactable = (Interactable)instance.User;
                    // call virtual OnExit
                    interactable.OnExitUseInteractable();
                    if (interactable.InteractUseEnded != null)
                    {
                        interactable.InteractUseEnded.Invoke();
                    }
                }

                private static void Handle(Instance instance, CommonMessages.Update msg)
                {
                    // Passes the Update on first, so the machine-level handler hides the outline
                    // before the subclass update hook runs.
                    StateNextHandler(instance, ref msg);

                    // Call virtual OnUpdate
                    Interactable interactable = (Interactable)instance.User;
                    interactable.OnUpdateUseInteractable();
                }
            }
        }
    }
    public static partial class Messages
    {
        /// <summary>
        /// Sent to request use. It is set through an object initializer, and the receiving state
        /// records RequestingUser as the pending user.
        /// </summary>
        public struct StartUsing
        {
            public InteractableUser RequestingUser { get; set; }
        }
        /// <summary>
        /// Sent to end use. InUse acts on it only when RequestingUser matches the current user.
        /// </summary>
        public struct StopUsing
        {
            public StopUsing(InteractableUser user)
            {
                this.RequestingUser = user;
            }
            public InteractableUser RequestingUser { get; set; }
        }
    }
}
