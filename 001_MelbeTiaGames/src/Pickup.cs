using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// Pickup is a nearly-stateless object that defines the basic behavior of pickups. Any variety of pickups should
/// be able to be implemented without additional classes using this base class. See the PickupInfo class for data
/// structure.
/// </summary>
public partial class Pickup : FX
{
    /// <summary>
    /// Timer names shared between where a timer is started and where its completion message is
    /// matched; both sides must use the same string.
    /// </summary>
    protected static class TimerIDs
    {
        public const string FlickerDelayComplete = "FlickerDelayComplete";
    }

    protected class PickupStateMachine : FXStateMachine
    {
        protected class Initialize : FXStateMachine.Initialize
        {
            /// <summary>
            /// Records the recipient even before the pickup is active, so an early BeginAcquire
            /// (such as from autoAcquire) is replayed when IdleWaitingForTouch is entered.
            /// </summary>
            private static void Handle(StateMachine.Instance instance, Pickup.Messages.BeginAcquire msg)
            {
                Pickup pickup = (Pickup)instance.User;
                pickup.recipient = msg.RecipientObject;
            }
        }

        protected class Active : FXStateMachine.Active
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Pickup pickup = (Pickup)instance.User;

                // If the pickup will expire, make it flicker before disappearing.
                if (pickup.Timers.IsTimerActive("LifetimeComplete"))
                {
                    // Flicker starts FlickerDuration seconds before expiry. With 10 seconds left
                    // and a 3 second flicker, the delay is 7; with 2 seconds left it clamps to 0
                    // and flickering starts at once.
                    float lifetimeRemaining = pickup.Timers.GetTimeRemaining("LifetimeComplete");
                    float delayTime = Mathf.Max(0f, lifetimeRemaining - FlickerDuration);
                    pickup.Timers.StartTimer(TimerIDs.FlickerDelayComplete, delayTime);
                }
            }

            protected class Idle : FXStateMachine.Active.Idle
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Idle immediately hands off to the waiting substate so that its Enter runs on
                    // every return to idle.
                    StateMachine.ChangeState<IdleWaitingForTouch>(instance);
                }

                /// <summary>
                /// Default pickup behavior - this state waits to be acquired, and begins lerping once acquired.
                /// </summary>
                private class IdleWaitingForTouch : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Pickup pickup = (Pickup)instance.User;

                        // If there is a game object set as the recepient but no collider touching us yet,
                        // immediately give them the pu (autoAcquire was used).
                        if (pickup.recipient != null)
                        {
                            // The recipient was already stored before this state was reached, so
                            // the pickup is acquired without any collider contact.
                            pickup.SendMsg(
                                new Pickup.Messages.BeginAcquire { RecipientObject = pickup.recipient });
                        }
                    }

                    // Handle the flicker timer completed from when this pickup spawned.
                    private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                    {
                        // We process this only in 'Idle Waiting For Touch' so that the pickup never flickers
                        // while it is being acquired and lerped to the player.
                        if (msg.TimerId == TimerIDs.FlickerDelayComplete)
                        {
                            Pickup pickup = (Pickup)instance.User;
                            pickup.SetFlickeringEnabled(true);
                        }
                        else
                        {
                            // Other timers, including the lifetime timer, pass to the parent
                            // states so that expiry still happens.
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }

                    private static void Handle(StateMachine.Instance instance, Pickup.Messages.BeginAcquire msg)
                    {
                        Pickup pickup = (Pickup)instance.User;
                        // With skipLerp the reward goes straight to msg.RecipientObject, which is
                        // stored as the recipient first.
                        if (pickup.skipLerp)
                        {
                            pickup.recipient = msg.RecipientObject;
                            pickup.AwardPickupToRecipient(pickup.recipient);
                            StateMachine.ChangeState<FXStateMachine.Dying>(instance);
                        }
                        else
                        {
                            // The recipient must be stored before entering IdleLerping, because
                            // Update reads it every frame.
                            pickup.recipient = msg.RecipientObject;
                            StateMachine.ChangeState<IdleLerping>(instance);
                        }
                    }
                }

                /// <summary>
                /// Default pickup behavior - lerp until the pickup is close enough to being acquired, then give the
                /// recipient the pickup and destroy this object.
                /// </summary>
                private class IdleLerping : State
                {
                    private static void Enter(StateMachine.Instance instance)
                    {
                        Pickup pickup = (Pickup)instance.User;

                        // Disable the collider and don't flicker while we lerp to the PU recipient.
                        pickup.pickupCollider.enabled = false;
                        pickup.SetFlickeringEnabled(false);

                        // The lerp always restarts from zero so that each acquisition runs the
                        // full approach.
                        pickup.lerpT = 0.0f;
                    }

                    private static void Handle(StateMachine.Instance instance, Pickup.Messages.LerpComplete msg)
                    {
                        Pickup pickup = (Pickup)instance.User;
                        pickup.AwardPickupToRecipient(pickup.recipient);
                        StateMachine.ChangeState<FXStateMachine.Dying>(instance);
                    }

                    private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                    {
                        Pickup pickup = (Pickup)instance.User;

                        // Lerp a fixed step towards the recipient each update.
                        pickup.lerpT = Mathf.Min(pickup.lerpT + (1.0f / 30.0f), 1.0f);
                        // Assumes the recipient still exists and has a root world object; a
                        // destroyed recipient would throw here.
                        Vector3 recipientPosition = pickup.recipient.GetRootWorldObject().CenterOfMassNode.Position;
                        Vector3 pickupPosition = pickup.Root.Position;
                        pickup.transform.position = Vector3.Lerp(pickupPosition, recipientPosition, pickup.lerpT);

                        // Acquire the pickup when it's close.
                        float pickupRadiusSqr = Mathf.Pow(6f, 2);
                        if ((recipientPosition - pickup.transform.position).sqrMagnitude <= pickupRadiusSqr)
                        {
                            // Awarding and then changing to Dying means the reward is given once
                            // per pickup, since Dying leaves the lerp states.
                            pickup.AwardPickupToRecipient(pickup.recipient);
                            StateMachine.ChangeState<FXStateMachine.Dying>(instance);
                        }
                        else
                        {
                            // Update is passed on only when the pickup has not been acquired, so
                            // parent states keep running while it flies.
                            StateMachine.StateNextHandler(instance, ref msg);
                        }
                    }
                }
            }
        }
    }

    public static partial class Messages
    {
        /// <summary>
        /// Message to begin acquiring the Pickup. Causes it to begin lerping.
        /// </summary>
        public struct BeginAcquire
        {
            /// <summary>
            /// Recipient object to acquire the pickup.
            /// </summary>
            /// <value>The recipient object.</value>
            public GameObject RecipientObject { get; set; }
        }
    }

    /// <summary>
    /// The duration of time to flicker on the pickup before it expires.
    /// </summary>
    private const float FlickerDuration = 3.0f;

    /// <summary>
    /// If true, then pick this up automatically given to player 0. Useful for boss fights, so players must
    /// immediately touch a pickup.
    /// </summary>
    [Header("Pickup")]
    [SerializeField]
    private bool autoAcquire;

    /// <summary>
    /// If true, the PU is not lerped.
    /// </summary>
    [SerializeField]
    private bool skipLerp;

    /// <summary>
    /// Set automatically by Setup when the pickup is built from code; an assigned value is applied
    /// in LateInitialize.
    /// </summary>
    [Tooltip("The PickupInfo that describes this pickup. Pickup info handles data that is not relevant to the state of the pickup.")]
    [SerializeField]
    private PickupInfo pickupInfo;

    [Tooltip("FX to play on recipient when they acquire the Pick Up.")]
    [SerializeField]
    private FX acquireFX;

    /// <summary>
    /// If true, then this pickup has been setup with a scriptable object created setup.
    /// </summary>
    private bool isSetup;

    /// <summary>
    /// The object that will receive the reward; it is null until an acquire begins or autoAcquire
    /// sets it.
    /// </summary>
    private GameObject recipient;

    private Collider2D pickupCollider;

    /// <summary>
    /// Only exists for pickups with a positive lifetime; it is null otherwise, and
    /// SetFlickeringEnabled checks for that.
    /// </summary>
    private HitFlicker flickerComponent;

    /// <summary>
    /// Progress of the glide toward the recipient, from 0 to 1.
    /// </summary>
    private float lerpT;

    /// <summary>
    /// Gets the type of the pickup that is defined by the PickupInfo object.
    /// </summary>
    /// <value>The type of the pickup.</value>
    public PickupInfo PickupType
    {
        get { return this.pickupInfo; }
    }

    /// <summary>
    /// Spawns the pick up attached as a child of the specified parent.
    /// </summary>
    /// <returns>The on world object, which now stands on its own rather than being attached to anything.</returns>
    /// <param name="info">PickupInfo, used to generate the pickup.</param>
    /// <param name="parent">Parent to attach the PU to and consider it 'At' when positioning it.</param>
    public static Pickup SpawnOnWorldObject(PickupInfo info, WorldObject parent)
    {
        // The pickup is positioned at the parent's top-down position first and then parented, so
        // it follows the parent, such as a projectile in flight.
        Pickup pickup = Pickup.SpawnAtPosition(info, parent.Root.TopDownPosition);
        pickup.transform.SetParent(parent.transform);
        return pickup;
    }

    /// <summary>
    /// Spawns a PU at the specified position and order in layer,
    /// </summary>
    /// <returns>The pickup.</returns>
    /// <param name="info">Info to construct from.</param>
    /// <param name="position">Position to spawn at.</param>
    public static Pickup SpawnAtPosition(PickupInfo info, TopDown2DVector position)
    {
        // Builds the whole pickup in code from info; info must not be null.
        GameObject obj = new GameObject("PU_" + info.name);
        Pickup pickup = obj.AddComponent<Pickup>();
        pickup.Setup(info);

        pickup.SnapTo2D(position);
        return pickup;
    }

    /// <summary>
    /// Enables or disables touch pickup. When enabled with autoAcquire, it acquires straight away
    /// for player 0, who must exist and have a player object.
    /// </summary>
    public void SetInteractable(bool isInteractable)
    {
        if (isInteractable && this.autoAcquire)
        {
            Player player = Player.FromIndex(0);
            this.recipient = player.PlayerObject;
            this.SendMsg(new Pickup.Messages.BeginAcquire
            {
                RecipientObject = this.recipient
            });
        }

        // pickupCollider only exists after Setup, so this must not be called before setup.
        this.pickupCollider.enabled = isInteractable;
    }

    /// <summary>
    /// If this pickup has not yet been setup, because it was not instantiated from a pickup object,
    /// then set it up from its assigned PickupInfo. This can be used to make FX into pickups.
    /// </summary>
    protected override void LateInitialize()
    {
        // isSetup stops Setup from running twice, which would add a second collider and a second
        // sprite hierarchy.
        if (this.pickupInfo != null && !this.isSetup)
        {
            this.Setup(this.pickupInfo);
        }

        base.LateInitialize();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // pickupInfo must be set by this point. Each PickupInfo subclass decides what counts as a
        // valid toucher.
        if (!this.pickupInfo.IsTouchColliderValid(other))
        {
            // It's not an inventory user. Return without handling.
            return;
        }

        // The master object is used, so a touch by any child collider credits the owning object.
        this.SendMsg(new Pickup.Messages.BeginAcquire { RecipientObject = other.GetMasterGameObject() });
    }

    private void Setup(PickupInfo info)
    {
        // Basic setup
        Transform myTransform = this.transform;
        this.pickupInfo = info;
        // Pickups are placed on layer 30 so that the physics settings decide what their trigger
        // can touch.
        this.gameObject.layer = 30;

        CircleCollider2D collider = this.gameObject.AddComponent<CircleCollider2D>();
        // The trigger radius of 13 is larger than the 6 unit acquire radius used while lerping.
        collider.radius = 13f;
        collider.isTrigger = true;
        this.pickupCollider = collider;

        // Sprite setup
        GameObject spritesGO = new GameObject("Sprites");
        spritesGO.transform.SetParent(myTransform, false);
        
        // Body is separated, so that a child shadow object can be placed below the sprites.
        GameObject bodyGO = new GameObject("Body");
        bodyGO.transform.SetParent(spritesGO.transform, false);
        SpriteRenderer spriteRend = bodyGO.AddComponent<SpriteRenderer>();
        spriteRend.sortingLayerID = 0;

        // Only pickups that expire get a flicker component, with half-transparent white as the
        // flicker color.
        if (info.LifetimeOverride > 0.0f)
        {
            // Pick up will expire, so make it flicker.
            this.flickerComponent = HitFlicker.AddToObject(bodyGO, new Color(1.0f, 1.0f, 1.0f, 0.5f));
        }

        // Z of the body is changed to make it look as if it's standing above the shadow. Y-axis sortby is used,
        // so still sort-able while looking as if they are standing on a shadow.
        bodyGO.transform.localPosition = new Vector3(0f, 3f, 0f);

        var sortable = SortSpriteByY.AddToObject(bodyGO, this.Root, new SpriteRenderer[] { spriteRend }, null);
        // Refreshed every frame because the pickup moves while it is carried and while it glides.
        sortable.RefreshEveryFrame = true;

        Animator animatorComponent = bodyGO.AddComponent<Animator>();
        // The animator sits on the body so that animations do not move the shadow.
        this.Animator = animatorComponent;

        GameObject shadowObject = new GameObject("Shadow");
        shadowObject.transform.SetParent(myTransform, false);
        WorldShadow.AddToObject(shadowObject, info.ShadowSprite, this.Root);

        this.CurrentAnimTemplate = info.AnimTemplate;

        // Copy over Info's properties.
        this.acquireFX = info.AcquireFX;
        this.ChainFX.Spawning = info.PickupIdleFX;
        this.ChainFX.SpawningAttachMode = FX.ChainedFX.AttachMode.Attached;
        this.autoAcquire = info.AutoAcquire;
        this.skipLerp = info.SkipLerp;
        this.LifetimeOverride = info.LifetimeOverride;
        this.ChainFX.Dying = info.PickupDieFX;
        // Marks setup as complete so that LateInitialize does not repeat it.
        this.isSetup = true;
    }

    /// <summary>
    /// Hands the reward over through PickupInfo, then plays acquireFX attached to the recipient's
    /// center of mass so it follows them.
    /// </summary>
    private void AwardPickupToRecipient(GameObject recipient)
    {
        // Give the PU to the recipient.
        this.pickupInfo.GiveToObject(recipient);

        if (this.acquireFX != null)
        {
            Node acquirerCenter = recipient.GetRootWorldObject().CenterOfMassNode;
            // Spawned at a -90 degree angle.
            FX fx = WorldObject.Spawn2D<FX>(this.acquireFX, acquirerCenter.TopDownPosition, -90.0f);
            fx.transform.SetParent(acquirerCenter.transform);
        }
    }

    private void SetFlickeringEnabled(bool shouldFlicker)
    {
        if (this.flickerComponent != null)
        {
            if (shouldFlicker)
            {
                // A duration of -1 is passed for the flash, and it runs until StopFlashing is
                // called.
                this.flickerComponent.Flash(-1f);
            }
            else
            {
                this.flickerComponent.StopFlashing();
            }
        }
    }

    private void OnLerpFinished(
        object sender, BaseController2D.LerpFinishedEventArgs e)
    {
        // Only a lerp finishing on this pickup's own controller completes the acquisition.
        if (sender.Equals(this.BaseController2D))
        {
            this.SendMsg<Messages.LerpComplete>(new Pickup.Messages.LerpComplete { });
        }
    }
}
