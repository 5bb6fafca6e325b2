using System;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// The base class for user-triggerable items. Examples of items include something like a Blink Bag or an Energy Gun.
/// This class implements a state machine that describes what states an item can go through, such as Unequipped, Idle, or Executing.
/// The class also outputs messages as appropriate so that the User (be it the player or an enemy) can gets notified
/// when a state transition has completed, such as after Warm Up, during which a User have to wait before using an item,
/// or for detecting charged up state.
/// </summary>
public abstract partial class Item : WorldObject
{
    [Header("Item")]
    [SerializeField]
    [MelbeTiaGames.Tools.BackingFieldTooltip]
    private ItemData data;

    [SerializeField]
    [Tooltip("The config to use when this Item is used.")]
    private UseConfig useConfig;

    [Space]
    [SerializeField]
    [Tooltip("Flags whether or not the use of this Item is toggled on and off.")]
    private bool isUseToggled;

    [SerializeField]
    [Tooltip("The config to use when this toggled-use Item is toggled off.")]
    [ConditionalShow("isUseToggled", true, true)]
    private UseConfig unUseConfig;

    [Space]
    [SerializeField]
    [ConditionalShow("isUseToggled", false, false)]
    [Tooltip("Flags whether or not the use of this Item can be re-triggered while in Execute state.")]
    private bool canRetriggerExecute;

    /// <summary>
    /// Set through SetNewOwner; the state machine sends notifications to this object.
    /// </summary>
    private WorldObject owner;
    private EnergyUser ownerEnergyUser;

    /// <summary>
    /// isToggledUseOn is the toggle's current state; isToggledUseTurningOff marks that the current
    /// use is the off-cycle and selects unUseConfig.
    /// </summary>
    private bool isToggledUseOn;
    private bool isToggledUseTurningOff;

    private FX warmUpFX;

    public ItemData Data
    {
        get
        {
            return this.data;
        }
    }

    public bool IsPrototype { get; set; }

    /// <summary>
    /// Gets the current Use Config. Because toggled items have two separate configs, this property automatically returns the one
    /// that should be used on a given tick based on the toggle state.
    /// </summary>
    /// <value>The current use config.</value>
    public UseConfig CurrentUseConfig
    {
        get
        {
            // While turning a toggle off, the off config drives warm-up, execute and cool-down.
            return this.isToggledUseTurningOff ? this.unUseConfig : this.useConfig;
        }

        protected set
        {
            // Writes go to the same config the getter would return for this tick.
            if (this.isToggledUseTurningOff)
            {
                this.unUseConfig = value;
            }
            else
            {
                this.useConfig = value;
            }
        }
    }

    /// <summary>
    /// Returns whether this item has been activated as a toggle and has not yet been deactivated.
    /// This property is only meaningful if the data flags this item as toggled.
    /// </summary>
    /// <value><c>true</c> if this instance is toggled use on; otherwise, <c>false</c>.</value>
    public bool IsToggledUseOn
    {
        get
        {
            return this.isToggledUseOn;
        }
    }

    /// <summary>
    /// Gets a value indicating whether this weapon can retrigger execute.
    /// </summary>
    /// <value><c>true</c> if can retrigger execute; otherwise, <c>false</c>.</value>
    public bool CanRetriggerExecute
    {
        get
        {
            // Toggled items never retrigger, and manual execute control overrides the inspector
            // flag.
            if (this.isUseToggled)
            {
                return false;
            }
            else
            {
                if (this.CurrentUseConfig.ExecuteStageConfig.IsControlManual)
                {
                    return false;
                }
                else
                {
                    return this.canRetriggerExecute;
                }
            }
        }
    }

    protected WorldObject Owner
    {
        get
        {
            return this.owner;
        }
    }

    /// <summary>
    /// Gets the animation ID to use for the execute anim.
    /// This is virtual so that subclasses can implement multiple execute anims if needed.
    /// </summary>
    /// <value>The execute animation I.</value>
    protected virtual Enum ExecuteAnimID
    {
        get
        {
            return Item.AnimID.Execute;
        }
    }

    public void SetNewOwner(WorldObject owner)
    {
        this.owner = owner;
        // The energy user is looked up once per owner change; a null result makes costed items
        // unusable.
        this.ownerEnergyUser = owner.GetComponent<EnergyUser>();
    }

    public virtual void SetUpgrades(ItemUpgrade[] itemUpgrades)
    {
    }

    /// <summary>
    /// Should return a list of the upgrades the Item has taken. If it doesn't support upgrades, return an empty list
    /// rather than null.
    /// </summary>
    /// <returns>The upgrades.</returns>
    public virtual ItemUpgrade[] GetUpgrades()
    {
        // Callers rely on a non-null array.
        return new ItemUpgrade[0];
    }

    /// <summary>
    /// Determine whether this item can be used.
    /// </summary>
    /// <returns><c>true</c>, if use was caned, <c>false</c> otherwise.</returns>
    public virtual bool CanBeUsed()
    {
        // Check EnergyUser (if it exists) for energy remaining.
        if (this.Data.EnergyCost.HasAnyCost)
        {
            // An item with any cost cannot be used without an energy user to pay it.
            if (this.ownerEnergyUser == null)
            {
                return false;
            }

            // Only the base cost is checked; sustained cost is drained later while toggled on.
            if (this.ownerEnergyUser.Energy.CurrentEnergy < this.Data.EnergyCost.BaseCost)
            {
                return false;
            }
        }

        return true;
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// Spawns a FX prefab at the specified location.
    /// </summary>
    /// <returns>The component reference to the spawned object.</returns>
    /// <param name="prefab">FX prefab to spawn.</param>
    /// <param name="spawnLocation">Spawn location.</param>
    /// <param name="attachToParent">If set to <c>true</c> attach to parent.</param>
    protected virtual FX SpawnFX(FX prefab, Transform spawnLocation, bool attachToParent, float faceHeading = -90.0f)
    {
        // The spawn keeps the item root's game height rather than the node's.
        var spawnPosition = new TopDown2DVector(spawnLocation.position, Root.TopDownPosition.GameHeight);
        var fx = Spawn2D<FX>(prefab, spawnPosition, faceHeading);
        if (attachToParent)
        {
            // The world position stays as spawned when parenting.
            fx.transform.SetParent(spawnLocation, true);
        }

        return fx;
    }

    /// <summary>
    /// Spawns the FX from stage config.
    /// </summary>
    /// <returns>The FX from stage config.</returns>
    /// <param name="itemStageConfig">Item stage config.</param>
    protected FX SpawnFXFromStageConfig(ItemStageConfig itemStageConfig)
    {
        var fxPrefab = itemStageConfig.StageFXPrefab;
        // A stage without an FX prefab spawns nothing and returns null.
        if (fxPrefab == null)
        {
            return null;
        }

        var spawnLocation = this.Root.FindNodeByID(itemStageConfig.StageFXNode);
        // FX spawned "from" a node stays in the world; FX spawned "on" a node follows it.
        bool attachToParent = !itemStageConfig.IsSpawnedFrom;
        // Forward rotation uses a heading of 0; otherwise the default of -90 is used.
        var faceHeading = itemStageConfig.RotateFXForward ? 0.0f : -90.0f;
        return this.SpawnFX(fxPrefab, spawnLocation.transform, attachToParent, faceHeading);
    }

    /// <summary>
    /// Can this item consume sustained energy (i.e. if the item is toggled on and drains
    /// energy over time, should it drain energy on this tick).
    /// The default implementation is to not drain energy if the User is interacting (such as
    /// interacting with an object to pick it up).
    /// </summary>
    /// <returns><c>true</c> if this instance can drain energy this tick; otherwise, <c>false</c>.</returns>
    protected virtual bool CanConsumeSustainedEnergyThisUpdate()
    {
        // Energy is not drained while the owner is interacting, but the drain timer still
        // restarts.
        var interactableUser = Owner.GetComponent<InteractableUser>();
        if (interactableUser != null && interactableUser.IsInteracting)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Configuration describing what behaviors should occur while the Item is in a given use stage
    /// when the User has control.
    /// When the User is in control, the Item logic makes transitions automatically (in between for example, going from
    /// WarmUpStage to ExecuteStage when the WarmUpAnim completes).
    /// </summary>
    [Serializable]
    public struct UserStageConfig
    {
        [Tooltip("Flags whether or not the User is allowed to move when in this in-use stage.")]
        public bool CanUserMove;

        [Tooltip("The amount to scale the movement of the User by.")]
        [ConditionalShow("CanUserMove", true)]
        public float MoveScale;

        [Tooltip("The MoveStyle that the User should use while in this in-use stage.")]
        public MoveStyle UserMoveStyle;

        [SerializeField]
        [Tooltip("The animation enum that the User should play while in this in-use stage.")]
        private EnumerationEntry userAnim;

        public Enum UserAnim
        {
            get
            {
                return this.userAnim;
            }

            set
            {
                this.userAnim = value;
            }
        }
    }

    protected enum AnimID
    {
        Idle,
        WarmUp,
        Execute,
        CoolDown
    }

    /// <summary>
    /// Config to describe what the Item and User pair should be doing during a given in-use stage
    /// when control is shared between both objects.
    /// The user has more control over Items because they might handle input from the user, and need to know
    /// what they should be allowing.
    /// </summary>
    [Serializable]
    public struct PairedStageConfig
    {
        [Tooltip("Which object should control this paired Item/User state.")]
        public ControllingObjectType ControllingObject;

        [Tooltip("Whether their control is automatic (i.e. animation-based) or manual (i.e. based on input or other logic).")]
        public ControlMethodType ControlMethod;

        [Tooltip("Settings for how this Item should behave when in this in-use stage.")]
        public ItemStageConfig ItemConfig;

        [Tooltip("Settings for how the User should behave when in this in-use stage.")]
        public UserStageConfig UserConfig;

        public bool IsItemControlled
        {
            get
            {
                return this.ControllingObject == ControllingObjectType.Item;
            }
        }

        public bool IsUserControlled
        {
            get
            {
                return this.ControllingObject == ControllingObjectType.User;
            }
        }

        public bool IsControlAutomatic
        {
            get
            {
                return this.ControlMethod == ControlMethodType.Automatic;
            }
        }

        public bool IsControlManual
        {
            get
            {
                return this.ControlMethod == ControlMethodType.Manual;
            }
        }

        public enum ControlMethodType
        {
            Automatic,
            Manual
        }

        public enum ControllingObjectType
        {
            Item,
            User
        }
    }

    /// <summary>
    /// Configuration describing what behaviors should occur while the Item is in a given use stage when the Item has control.
    /// When the Item is in control, its behavior is usually driven by animations (in between goes to WarmUpStage
    /// when the WarmUpAnim completes).
    /// </summary>
    [Serializable]
    public struct ItemStageConfig
    {
        [Tooltip("An optional FX prefab to spawn when entering this in-use stage.")]
        public FX StageFXPrefab;

        [Tooltip("The spawn Node for this in-use stage's FX.")]
        public NodeID StageFXNode;

        [Tooltip("Flags whether to spawn the FX 'from' the Node versus 'on' the Node.")]
        public bool IsSpawnedFrom;

        [Tooltip("Flags whether to rotate the spawned FX to face forward along the Node.")]
        public bool RotateFXForward;
    }

    [Serializable]
    public class UseConfig
    {
        // WarmUp
        [SerializeField]
        [Tooltip("Flags whether or not this Item has a warm-up behavior.")]
        private bool hasWarmUpStage;

        [SerializeField]
        [Tooltip("Settings for this User/Item paired warm-up stage.")]
        [ConditionalShow("hasWarmUpStage", true, true)]
        private PairedStageConfig warmUpStageConfig;

        // Execute
        [SerializeField]
        [Tooltip("Settings for this User/Item paired execute stage.")]
        private PairedStageConfig executeStageConfig;

        // CoolDown
        [SerializeField]
        [Tooltip("Flags whether or not this Item has a cool-down behavior.")]
        private bool hasCoolDownStage;

        [SerializeField]
        [Tooltip("Settings for this Item's cool-down stage.")]
        [ConditionalShow("hasCoolDownStage", true, true)]
        private ItemStageConfig coolDownStageConfig;

        // User Recovery
        [SerializeField]
        [Tooltip("Flags whether or not the User is required to recover after using this Item.")]
        private bool forceUserRecovery;

        [SerializeField]
        [Tooltip("Settings for the User's recovery stage.")]
        [ConditionalShow("forceUserRecovery", true, true)]
        private UserStageConfig recoveryUserConfig;

        public bool HasWarmUpStage
        {
            get
            {
                return this.hasWarmUpStage;
            }
        }

        public PairedStageConfig WarmUpStageConfig
        {
            get
            {
                return this.warmUpStageConfig;
            }
        }

        public PairedStageConfig ExecuteStageConfig
        {
            get
            {
                return this.executeStageConfig;
            }

            set
            {
                this.executeStageConfig = value;
            }
        }

        public bool HasCoolDownStage
        {
            get
            {
                return this.hasCoolDownStage;
            }
        }

        public ItemStageConfig CoolDownStageConfig
        {
            get
            {
                return this.coolDownStageConfig;
            }
        }

        public bool ForceUserRecovery
        {
            get
            {
                return this.forceUserRecovery;
            }
        }

        public UserStageConfig RecoveryUserConfig
        {
            get
            {
                return this.recoveryUserConfig;
            }
        }
    }

    /// <summary>
    /// State machine describing state execution and transitions for an Item.
    /// </summary>
    protected class ItemStateMachine : StateMachine
    {
        [State.InitialStateAttribute]
        protected class Initialize : State
        {
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // Passes the message on to the next handler before leaving the initial state.
                StateNextHandler(instance, ref msg);
                ChangeState<Unequipped>(instance);
            }
        }

        /// <summary>
        /// State machine state for when the item is equipped.
        /// </summary>
        protected class Equipped : State
        {
            private static void Enter(Instance instance)
            {
                // Equipped is a parent state; entering it moves straight into Idle.
                ChangeState<Idle>(instance);
            }

            private static void Handle(Instance instance, Item.Messages.Unequip msg)
            {
                ChangeState<Unequipped>(instance);
            }

            /// <summary>
            /// State machine state for when the item is equipped and not currently in use.
            /// </summary>
            protected class Idle : State
            {
                private static void Enter(Instance instance)
                {
                    Item item = instance.User as Item;

                    if (item.HasAnim(AnimID.Idle))
                    {
                        item.PlayAnim(AnimID.Idle);
                    }
                }

                /// <summary>
                /// For toggled items each warm-up or execute flips the toggle, so a second use in
                /// Idle is the off-cycle.
                /// </summary>
                private static void Handle(Instance instance, Item.Messages.WarmUp msg)
                {
                    // Cancel toggle use if on.
                    if ((instance.User as Item).isUseToggled)
                    {
                        ToggleUse(instance);
                    }

                    ChangeState<WarmingUp>(instance);
                }

                private static void Handle(Instance instance, Item.Messages.BeginExecution msg)
                {
                    // Cancel toggle use if on.
                    if ((instance.User as Item).isUseToggled)
                    {
                        ToggleUse(instance);
                    }

                    ChangeState<Execute>(instance);
                }

                // Toggles the use of the item (activate it if off, deactivate it if on).
                private static void ToggleUse(Instance instance)
                {
                    Item item = instance.User as Item;
                    // Turning-off is set from the old value: on becomes off with turning-off true;
                    // off becomes on with turning-off false.
                    item.isToggledUseTurningOff = item.isToggledUseOn;
                    item.isToggledUseOn = !item.isToggledUseOn;
                }
            }

            /// <summary>
            /// State machine state for when the item is in the warm-up stage before being fully charged up.
            /// </summary>
            protected class WarmingUp : State
            {
                private static void Enter(Instance instance)
                {
                    Item item = instance.User as Item;
                    var currentUseConfig = item.CurrentUseConfig;

                    // Without a warm-up anim no AnimationCompleted would arrive, so completion is
                    // notified at once to keep the user from waiting.
                    if (!item.HasAnim(AnimID.WarmUp))
                    {
                        string errorMessage = string.Format(
                            "Item [{0}] tried to play WarmUp animation but has no Warmup anim slotted in its AnimTemplate.",
                            item);

                        // Send the message to exit WarmUp, so users get the message and get out of their animation.
                        item.Owner.SendMsg(new Item.Notify.WarmUpComplete()
                            {
                                Item = item
                            });

                        return;
                    }

                    // Only play anim if it exists.
                    item.PlayAnim(AnimID.WarmUp);
                    // Kept so Exit can kill the warm-up FX however the state is left.
                    item.warmUpFX = item.SpawnFXFromStageConfig(currentUseConfig.WarmUpStageConfig.ItemConfig);
                }

                private static void Exit(Instance instance)
                {
                    Item item = instance.User as Item;
                    if (item.warmUpFX != null)
                    {
                        item.warmUpFX.SendMsg(new FX.Messages.Die());
                        item.warmUpFX = null;
                    }
                }

                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    Item item = instance.User as Item;
                    item.Owner.SendMsg(new Item.Notify.WarmUpComplete()
                        {
                            Item = item
                        });
                }
                    
                /// <summary>
                /// The owner answers WarmUpComplete with BeginExecution; the anim end alone does
                /// not advance the state.
                /// </summary>
                private static void Handle(Instance instance, Item.Messages.BeginExecution msg)
                {
                    ChangeState<Execute>(instance);
                }
            }

            /// <summary>
            /// State machine state for when the item is executing (i.e. a blinkbag has been blinked and is alive
            /// or a gun visually fires).
            /// </summary>
            protected class Execute : State
            {
                private static void Enter(Instance instance)
                {
                    Item item = instance.User as Item;
                    var currentUseConfig = item.CurrentUseConfig;

                    // The off-cycle of a toggle charges no base cost, so only switching on pays.
                    if (item.ownerEnergyUser != null && !item.isToggledUseTurningOff)
                    {
                        item.ownerEnergyUser.Energy.ConsumeEnergy(item.Data.EnergyCost.BaseCost);
                    }

                    item.SpawnFXFromStageConfig(currentUseConfig.ExecuteStageConfig.ItemConfig);

                    // With no execute anim and automatic item control, execution completes inside
                    // Enter; otherwise it waits for EndExecution.
                    if (item.HasAnim(item.ExecuteAnimID))
                    {
                        item.PlayAnim(item.ExecuteAnimID);
                    }
                    else
                    {
                        // Enter the next state automatically if possible.
                        if (currentUseConfig.ExecuteStageConfig.IsItemControlled)
                        {
                            if (currentUseConfig.ExecuteStageConfig.IsControlAutomatic)
                            {
                                GoToNextState(instance);
                            }
                        }
                    }
                }

                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    var currentUseConfig = (instance.User as Item).CurrentUseConfig;
                    if (currentUseConfig.ExecuteStageConfig.IsItemControlled)
                    {
                        if (currentUseConfig.ExecuteStageConfig.IsControlAutomatic)
                        {
                            GoToNextState(instance);
                        }
                    }
                }
                    
                private static void Handle(Instance instance, Item.Messages.EndExecution msg)
                {
                    GoToNextState(instance);
                }

                private static void Handle(Instance instance, Item.Messages.Retrigger msg)
                {
                    // Retrigger returns to Idle so a following BeginExecution can execute again.
                    ChangeState<Idle>(instance);
                }
                    
                // Changes the state to the next state after execution based on Config.
                private static void GoToNextState(Instance instance)
                {
                    Item item = instance.User as Item;
                    var currentUseConfig = item.CurrentUseConfig;

                    // Send execution complete message to the Item owner.
                    item.Owner.SendMsg(new Item.Notify.ExecutionComplete() { Item = item });

                    // Cool-down takes priority; its own anim completion then chooses between
                    // ToggledActive and Idle.
                    if (currentUseConfig.HasCoolDownStage)
                    {
                        ChangeState<CoolDown>(instance);
                    }
                    else if (item.isToggledUseOn)
                    {
                        ChangeState<ToggledActive>(instance);
                    }
                    else
                    {
                        ChangeState<Idle>(instance);
                    }
                }
                    
            }

            /// <summary>
            /// State machine state for when the item is cooling down before being used.
            /// </summary>
            protected class CoolDown : State
            {
                private static void Enter(Instance instance)
                {
                    Item item = instance.User as Item;
                    var currentUseConfig = item.CurrentUseConfig;

                    item.SpawnFXFromStageConfig(currentUseConfig.CoolDownStageConfig);

                    if (item.HasAnim(AnimID.CoolDown))
                    {
                        item.PlayAnim(AnimID.CoolDown);
                    }
                    else if (item.isToggledUseOn)
                    {
                        // Without a cool-down anim the state moves on at once.
                        ChangeState<ToggledActive>(instance);
                    }
                    else
                    {
                        ChangeState<Idle>(instance);
                    }
                }

                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    Item item = instance.User as Item;
                    if (item.isToggledUseOn)
                    {
                        ChangeState<ToggledActive>(instance);
                    }
                    else
                    {
                        ChangeState<Idle>(instance);
                    }
                }
            }
        }

        /// <summary>
        /// Lives outside Equipped, so equip and unequip are handled here directly.
        /// </summary>
        protected class ToggledActive : State
        {
            private static void Enter(Instance instance)
            {
                Item item = instance.User as Item;
                if (item.Data.EnergyCost.HasSustainedCost)
                {
                    // The first drain tick starts only when the data has a sustained cost;
                    // otherwise energy is only flagged as in use.
                    item.Timers.StartTimer(TimerIDs.ConsumeSustainedEnergy, item.Data.EnergyCost.SustainedCostTickInterval);
                }

                // The owner's energy user is optional.
                if (item.ownerEnergyUser != null)
                {
                    item.ownerEnergyUser.IsEnergyBeingConsumed = true;
                }
            }

            private static void Exit(Instance instance)
            {
                Item item = instance.User as Item;
                // Stopping the timer on every exit prevents a drain tick arriving in another
                // state.
                item.Timers.StopTimer(TimerIDs.ConsumeSustainedEnergy);
                if (item.ownerEnergyUser != null)
                {
                    item.ownerEnergyUser.IsEnergyBeingConsumed = false;
                }
            }

            private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.ConsumeSustainedEnergy)
                {
                    Item item = instance.User as Item;
                    if (item.IsToggledUseOn && item.ownerEnergyUser != null)
                    {
                        if (item.CanConsumeSustainedEnergyThisUpdate())
                        {
                            item.ownerEnergyUser.Energy.ConsumeEnergy(item.Data.EnergyCost.SustainedCost);
                        }

                        // The tick is rescheduled while any energy remains; at zero the item
                        // cancels itself, which unequips it.
                        if (item.ownerEnergyUser.Energy.CurrentEnergyPercentage > 0.0f)
                        {
                            item.Timers.StartTimer(TimerIDs.ConsumeSustainedEnergy, item.Data.EnergyCost.SustainedCostTickInterval);
                        }
                        else
                        {
                            item.SendMsg(new Item.Messages.CancelUseFromItem());
                        }
                    }
                }
                else
                {
                    // Other timers are passed on so they are not swallowed here.
                    StateNextHandler(instance, ref msg);
                }
            }

            private static void Handle(Instance instance, Item.Messages.Equip msg)
            {
                ChangeState<Equipped>(instance);
            }

            private static void Handle(Instance instance, Item.Messages.Unequip msg)
            {
                ChangeState<Unequipped>(instance);
            }
        }
            
        /// <summary>
        /// State machine state for when the item is no longer in the user's inventory.
        /// </summary>
        protected class Unequipped : State
        {
            private static void Enter(Instance instance)
            {
                Item item = instance.User as Item;

                // Reset so the next equip starts with the normal use config.
                item.isToggledUseTurningOff = false;

                // The item is inactive while unequipped and reactivated on Exit.
                item.gameObject.SetActive(false);
            }
                
            private static void Exit(Instance instance)
            {
                Item item = instance.User as Item;
                item.gameObject.SetActive(true);
            }

            private static void Handle(Instance instance, Item.Messages.Equip msg)
            {
                ChangeState<Equipped>(instance);
            }
        }

        /// <summary>
        /// Both cancels are handled on the machine itself, so they apply in any state.
        /// </summary>
        private static void Handle(Instance instance, Item.Messages.CancelUseFromUser msg)
        {
            Item item = instance.User as Item;
            if (item.isUseToggled)
            {
                item.isToggledUseOn = false;
                // Turning-off stays set until Unequipped resets it.
                item.isToggledUseTurningOff = true;
            }

            instance.SendMsg(new Item.Messages.Unequip());
        }

        private static void Handle(Instance instance, Item.Messages.CancelUseFromItem msg)
        {
            Item item = instance.User as Item;
            if (item.isUseToggled)
            {
                item.isToggledUseOn = false;
                item.isToggledUseTurningOff = true;
            }

            // Only cancels from the item notify the owner; a user cancel does not.
            item.Owner.SendMsg(new Item.Notify.UseCancelledFromItem() { Item = item });
            instance.SendMsg(new Item.Messages.Unequip());
        }
    }

    public static partial class Notify
    {
        /// <summary>
        /// ExecutionComplete called when the Item's execution is complete but does not directly correspond to the User's or Item's
        /// animations. 
        /// An example might be a weapon that fired a given number of times, and the execution is composed of several animations.
        /// This should not be used for animation complete events (unless those animations correspond exactly to the execution logic).
        /// </summary>
        public struct ExecutionComplete
        {
            public Item Item;
        }

        /// <summary>
        /// Notify that the use of an Item was cancelled without the use of it completing (such as being interrupted).  
        /// </summary>
        public struct UseCancelledFromItem
        {
            public Item Item;
        }

        /// <summary>
        /// Notifies that the Warm Up of an Item is complete.  
        /// </summary>
        public struct WarmUpComplete
        {
            public Item Item;
        }
    }

    protected static class TimerIDs
    {
        /// <summary>
        /// Used as the key when starting, stopping and matching the sustained drain timer.
        /// </summary>
        public const string ConsumeSustainedEnergy = "ConsumeSustainedEnergy";
    }
}
