/*
 * Runs a controllable world object through a nested state machine: spawn, idle with an occasional
 * random "spice" idle, generic animations requested through CharacterWantsTo, then dying, corpse
 * and destruction. Each BaseUpdate runs the derived-class hook, then pre-updates and updates the
 * brain, then sends CheckChangeStates so states can react to that frame's decisions. The brain is
 * built in LateInitialize from one of two prefabs, chosen by IsAIControlled. Surface change events
 * spawn exit and enter FX and keep one sustained FX attached to the root. The destroy-immediately
 * flag carried by Die messages decides whether the dying and dead animations and the destroy FX
 * are played or skipped.
 */
using System;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;

/// <summary>
/// WorldObject that can be controlled by either the user or AI.
/// </summary>
[RequireComponent(typeof(TeamUser))]
public partial class Character : WorldObject, IStateMachineUser
{
    /// <summary>
    /// Used as the fixed length of the step in GetBestPositionForTileAttraction, so its result
    /// always lies this far from the current position in the XY plane.
    /// </summary>
    public const float CharacterRadius = 8;

    [Header("Character")]
    [SerializeField]
    [Tooltip("Flags whether or not this Character is controlled by AI.")]
    private bool isAIControlled;

    [SerializeField]
    [Tooltip("The Brain to use when this Character is controlled by AI.")]
    private Brain aiBrain;

    [SerializeField]
    [Tooltip("The Brain to use when this Character is controlled by a human.")]
    private Brain humanBrain;

    /// <summary>
    /// The spice timer length is drawn from these bounds each time IdleWithNoSpice is entered; a
    /// Max of zero or less disables the spice idle entirely.
    /// </summary>
    [SerializeField]
    [Tooltip("Specify the random range to wait before playing a Spice Idle")]
    private FloatBounds randomIdleTime;

    [SerializeField]
    [Tooltip("")]
    private FX destroyFXPrefab;

    [SerializeField]
    [Tooltip("")]
    private FX spiceIdleFXPrefab;

    [SerializeField]
    [Tooltip("")]
    private NodeID spiceIdleNodeID;

    /// <summary>
    /// The live instance built by ResetBrain from aiBrain or humanBrain; it stays null if the
    /// selected prefab is missing.
    /// </summary>
    private Brain brain;
    private bool isInInvoluntaryState;
    private TeamUser cachedTeamUser;
    /// <summary>
    /// The stay FX of the current surface; it is kept across surface changes whose StayFX prefab is
    /// the same, and replaced otherwise.
    /// </summary>
    private FX sustainedSurfaceFX;

    /// <summary>
    /// Raised when the spice timer fires and consumed at the next idle loop end, so the spice idle
    /// only starts on a loop boundary; Exit of IdleWithNoSpice clears it.
    /// </summary>
    private bool isSpiceIdleQueued;

    /// <summary>
    /// Written by the Die handlers and read by Dying, Corpse and Destroying to skip the dying and
    /// dead animations and the destroy FX.
    /// </summary>
    private bool isDestroyingImmediately;

    // Animation state
    private Enum currentGenericAnimation;

    /// <summary>
    /// Looked up on every read, not cached.
    /// </summary>
    public bool IsPlayer { get { return Player.FromGameObject(gameObject) != null; } }

    public bool IsAIControlled
    {
        get
        {
            return this.isAIControlled;
        }

        set
        {
            this.isAIControlled = value;
        }
    }

    public Brain Brain { get { return this.brain; } }

    public bool IsInInvoluntaryState
    {
        get
        {
            return this.isInInvoluntaryState;
        }

        protected set
        {
            this.isInInvoluntaryState = value;
        }
    }

    public TeamUser TeamUser
    {
        get
        {
            // Filled lazily on first read; RequireComponent ensures the component is present on
            // the same object.
            if (this.cachedTeamUser == null)
            {
                this.cachedTeamUser = this.GetExpectedComponent<TeamUser>();
            }

            return this.cachedTeamUser;
        }
    }

    /// <summary>
    /// Gets what this Character wants to do. These are goals, and this character's state machine
    /// will use them to change states and do whatever this character wants.
    /// </summary>
    /// <value>The character wants to.</value>
    public Desired CharacterWantsTo { get; private set; }

    /// <summary>
    /// Suppresses only the spice idle FX; the SpiceIdle animation still plays.
    /// </summary>
    public bool DisableSpiceIdleFX
    {
        get;
        set;
    }

    /// <summary>
    /// Derived classes can override this to change the animation played in IdleWithNoSpice; it is
    /// still played only if HasAnim reports it.
    /// </summary>
    protected virtual Enum IdleAnimID
    {
        get
        {
            return AnimID.Idle;
        }
    }

    protected bool IsDestroyingImmediately
    {
        get
        {
            return this.isDestroyingImmediately;
        }
    }

    /// <summary>
    /// When set, Dying goes straight to Corpse even if a Dying animation exists; corpse collision
    /// is still applied first.
    /// </summary>
    protected bool SkipDyingAnimation
    {
        get;
        set;
    }

    protected override void Initialize()
    {
        base.Initialize();
        // CharacterWantsTo stays null until this runs, and the Idle and GenericAnimation handlers
        // read it on every update.
        this.CharacterWantsTo = new Desired();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();
        // Without a controller no surface FX are ever spawned, since OnSurfaceChanged is never
        // subscribed.
        if (this.BaseController2D != null)
        {
            this.BaseController2D.SurfaceChanged += OnSurfaceChanged;
        }

        // Runs after base initialization so the brain binds to a fully initialized character.
        ResetBrain();
    }

    protected void ResetBrain()
    {
        // If the selected prefab is null the method returns early and any existing brain is kept;
        // for example, setting IsAIControlled to true with no aiBrain leaves the current human
        // brain running.
        Brain brainPrefab = this.IsAIControlled ? this.aiBrain : this.humanBrain;
        if (brainPrefab == null)
        {
            return;
        }

        if (this.brain != null)
        {
            // The old brain is told to destroy itself and the reference is dropped before the
            // replacement is created.
            this.brain.SendMsg(new Brain.Messages.Destroy());
            this.brain = null;
        }

        this.brain = Instantiate(brainPrefab.gameObject).GetComponent<Brain>();
        // Passing false keeps the prefab's local transform, so the brain sits at the same offset
        // under every character.
        this.brain.transform.SetParent(this.transform, false);
        this.brain.BindToObject(this);
        // Listeners are notified only after BindToObject, so they receive a brain already bound to
        // this character.
        this.NotificationListeners.SendMessageToAll(new Notify.BrainCreated() { Character = this });
    }

    /// <summary>
    /// Sealed so derived classes hook in through CharacterBaseUpdate instead; CheckChangeStates is
    /// sent last so states see the brain's decisions from this frame.
    /// </summary>
    protected sealed override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);

        this.CharacterBaseUpdate();

        if (this.brain != null)
        {
            this.brain.PreUpdate(Time.deltaTime);
            this.brain.SendMsg(new Brain.Messages.Update() { DeltaTime = Time.deltaTime });
        }

        this.SendMsg(new Messages.CheckChangeStates());
    }

    /// <summary>
    /// Allow derived classes to be able to use this common function.
    /// </summary>
    protected virtual void CharacterBaseUpdate()
    {
    }

    protected void SwitchToCorpseCollision()
    {
        // Colliders on the listed layers are moved to the Corpse layer and all others are
        // disabled; for example, a Character-layer collider becomes Corpse, while a collider on
        // any unlisted layer is switched off.
        Collider2D[] bodyColliders = this.GetBodyColliders();
        foreach (Collider2D collider in bodyColliders)
        {
            if (collider.gameObject.layer == (int)Layer.Character ||
                collider.gameObject.layer == (int)Layer.Trigger ||
                collider.gameObject.layer == (int)Layer.Item ||
                collider.gameObject.layer == (int)Layer.UnClimbable ||
                collider.gameObject.layer == (int)Layer.Environment ||
                collider.gameObject.layer == (int)Layer.Corpse)
            {
                collider.gameObject.layer = (int)Layer.Corpse;
            }
            else
            {
                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns the current position unchanged when no room contains it; otherwise it steps
    /// CharacterRadius toward the nearest tile center, e.g. from x 10 toward a center at x 16 gives
    /// x 18.
    /// </summary>
    protected TopDown2DVector GetBestPositionForTileAttraction()
    {
        TopDown2DVector pos  = this.Root.TopDownPosition;
        Room room = GetContainingRoom();
        if (room == null)
        {
            return pos;
        }

        // Move towards the center of the nearest tile
        Vector3 centerOfClosestTile = room.GetCenterOfTileAtWorldPosition(pos.WorldSpaceVector);
        float z = pos.GameHeight;
        TopDown2DVector target = new TopDown2DVector(centerOfClosestTile, z);
        TopDown2DVector vectorToTarget = target - pos;
        vectorToTarget.Normalize();

        // Only the XY part of the direction is scaled, so the returned position keeps the original
        // game height.
        TopDown2DVector offset = new TopDown2DVector(vectorToTarget.GameSpaceXY * Character.CharacterRadius);
        return pos + offset;
    }

    protected virtual void OnDying()
    {
    }

    /// <summary>
    /// Occurs when the surface that the character is on changes.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">The old and new surface.</param>
    protected virtual void OnSurfaceChanged(object sender, BaseController2D.SurfaceChangedEventArgs e)
    {
        SurfaceManager.SurfaceData oldSurfaceData = Singleton<SurfaceManager>.Instance.GetSurfaceData(e.OldSurfaceID);
        SurfaceManager.SurfaceData newSurfaceData = Singleton<SurfaceManager>.Instance.GetSurfaceData(e.NewSurfaceID);
        TopDown2DVector characterPosition = this.Root.TopDownPosition;

        // Only stop the existing sustained FX here if it's different. We may want to change
        // the colors of the Stay FX, but not the entering / exiting FX
        if (oldSurfaceData.StayFX != newSurfaceData.StayFX && this.sustainedSurfaceFX != null)
        {
            this.sustainedSurfaceFX.SendMsg(new FX.Messages.Die());
            this.sustainedSurfaceFX.Detach();
            this.sustainedSurfaceFX = null;
        }

        // Exit and enter FX are spawned at the character's position without being parented, so
        // they stay where the change happened.
        if (oldSurfaceData.ExitFX != null)
        {
            Spawn2D<FX>(oldSurfaceData.ExitFX, characterPosition);
        }

        if (newSurfaceData.EnterFX != null)
        {
            Spawn2D<FX>(newSurfaceData.EnterFX, characterPosition);
        }

        // A new stay FX starts only when none survived above; parenting with world position kept
        // makes it follow the character from where it spawned.
        if (this.sustainedSurfaceFX == null && newSurfaceData.StayFX != null)
        {
            this.sustainedSurfaceFX = Spawn2D<FX>(newSurfaceData.StayFX, characterPosition);
            this.sustainedSurfaceFX.transform.SetParent(this.Root.transform, true);
        }
    }

    private void OnEnterSpiceIdle()
    {
        if (this.spiceIdleFXPrefab != null && !DisableSpiceIdleFX)
        {
            // The FX is placed at the configured node rather than at the character's root
            // position.
            Spawn2D<FX>(this.spiceIdleFXPrefab, this.Root.FindNodeByID(this.spiceIdleNodeID).TopDownPosition);
        }
    }

    protected enum DeathType
    {
        _None = 0,
        Normal,
        PopOut,
    }

    public enum AnimID
    {
        Spawn,
        Dying,
        Dead,
        Idle,
        SpiceIdle
    }

    /// <summary>
    /// States run Initialize, then Spawning, then Idle and its substates until Die arrives, then
    /// Dying, Corpse and Destroying. Each state's behaviour comes from its static Enter, Exit and
    /// Handle methods.
    /// </summary>
    protected class CharacterStateMachine : StateMachine
    {
        [StateMachine.State.InitialState]
        protected class Initialize : State
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // The initialization message is passed on before the state changes to Spawning.
                StateMachine.StateNextHandler(instance, ref msg);
                ChangeState<Spawning>(instance);
            }
        }

        protected class Spawning : State
        {
            private static void Enter(Instance instance)
            {
                Character character = (Character)instance.User;
                // Characters without a Spawn animation go straight to Idle instead of waiting for
                // AnimationCompleted.
                if (character.HasAnim(AnimID.Spawn))
                {
                    character.PlayAnim(AnimID.Spawn);
                }
                else
                {
                    ChangeState<Idle>(instance);
                }
            }

            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                ChangeState<Idle>(instance);
            }
        }

        protected class Idle : State
        {
            private static void Enter(Instance instance)
            {
                // Idle itself only hands over to IdleWithNoSpice; its Update handler switches to
                // GenericAnimation as soon as a generic animation is requested.
                ChangeState<IdleWithNoSpice>(instance);
            }

            private static void Handle(Instance instance, CommonMessages.Update msg)
            {
                Character character = (Character)instance.User;
                if (character.CharacterWantsTo.GenericAnimIDToPlay != null)
                {
                    ChangeState<GenericAnimation>(instance);
                }
            }

            protected class IdleWithNoSpice : State
            {
                private static void Enter(Instance instance)
                {
                    var character = (Character)instance.User;
                    if (character.HasAnim(character.IdleAnimID))
                    {
                        character.PlayAnim(character.IdleAnimID);
                    }

                    // The timer is restarted on every entry, so each return from SpiceIdle or
                    // GenericAnimation draws a new random delay.
                    TryStartingSpiceIdleTimer(instance);
                }

                private static void TryStartingSpiceIdleTimer(Instance instance)
                {
                    Character character = (Character)instance.User;
                    // Both a positive maximum delay and a SpiceIdle animation are required, which
                    // is why SpiceIdle.Enter can play that animation without checking for it.
                    if (character.randomIdleTime.Max > 0 && character.HasAnim(AnimID.SpiceIdle))
                    {
                        character.Timers.StartTimer(Character.TimerIDs.SpiceDelayComplete, character.randomIdleTime.GetRandomValueWithinBounds());
                    }
                }

                /// <summary>
                /// Clearing the flag here keeps a timer that fired before leaving from starting a
                /// spice idle later.
                /// </summary>
                private static void Exit(Instance instance)
                {
                    ((Character)instance.User).isSpiceIdleQueued = false;
                }

                // When the timer completes, check if the idle can change this frame. If so, change the state
                private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Only the spice timer sets the flag, and every timer message is still passed
                    // on to other handlers.
                    if (msg.TimerId == TimerIDs.SpiceDelayComplete)
                    {
                        ((Character)instance.User).isSpiceIdleQueued = true;
                    }

                    StateMachine.StateNextHandler(instance, ref msg);
                }

                private static void Handle(Instance instance, CommonMessages.AnimationLoopCompleted msg)
                {
                    // If the timer fired mid-loop, the spice idle starts here, once the current
                    // idle loop finishes; otherwise the loop event is passed on.
                    if (((Character)instance.User).isSpiceIdleQueued)
                    {
                        ChangeState<SpiceIdle>(instance);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }

            protected class SpiceIdle : State
            {
                private static void Enter(Instance instance)
                {
                    Character character = (Character)instance.User;
                    character.PlayAnim(AnimID.SpiceIdle);

                    // Play the FX after the spice state is entered.
                    character.OnEnterSpiceIdle();
                }

                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // Returning to IdleWithNoSpice replays the idle animation and starts a fresh
                    // spice timer.
                    ChangeState<IdleWithNoSpice>(instance);
                }
            }

            protected class GenericAnimation : State
            {
                private static void Enter(Instance instance)
                {
                    PlayGenericAnimFromWantsTo(instance);
                }

                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    ChangeState<IdleWithNoSpice>(instance);
                }

                private static void Handle(Instance instance, CommonMessages.Update msg)
                {
                    Character character = (Character)instance.User;
                    // Equals compares boxed enum values by value; == on two Enum references would
                    // compare object identity and report a change every frame.
                    if (character.CharacterWantsTo.GenericAnimIDToPlay == null)
                    {
                        // If the animation wants to stop it, then do so.
                        ChangeState<IdleWithNoSpice>(instance);
                    }
                    else if (!character.CharacterWantsTo.GenericAnimIDToPlay.Equals(character.currentGenericAnimation))
                    {
                        // Play the new animation if the desired one changed
                        PlayGenericAnimFromWantsTo(instance);
                    }
                }

                private static void PlayGenericAnimFromWantsTo(Instance instance)
                {
                    Character character = (Character)instance.User;
                    // Stores the requested ID so the Update handler can tell when the request
                    // changes.
                    character.currentGenericAnimation = character.CharacterWantsTo.GenericAnimIDToPlay;
                    character.PlayAnim(character.CharacterWantsTo.GenericAnimIDToPlay);
                }
            }
        }

        protected class Dying : State
        {
            private static void Enter(Instance instance)
            {
                Character character = (Character)instance.User;
                // The hook and the Dying notification run before the branch, so they happen on
                // both the immediate and the animated paths.
                character.OnDying();
                character.NotificationListeners.SendMessageToAll(new Notify.Dying() { Character = character });

                if (character.IsDestroyingImmediately)
                {
                    ChangeState<Corpse>(instance);
                }
                else
                {
                    // Corpse collision is applied before the Dying animation starts, so the body
                    // uses it for the whole animation.
                    character.SwitchToCorpseCollision();
                    if (character.HasAnim(AnimID.Dying) && !character.SkipDyingAnimation)
                    {
                        character.PlayAnim(AnimID.Dying);
                    }
                    else
                    {
                        ChangeState<Corpse>(instance);
                    }
                }
            }

            private static void Handle(Instance instance, Character.Messages.Die msg)
            {
                // Only a destroy-immediately Die cuts the dying short; a normal Die arriving here
                // is ignored.
                if (msg.DestroyImmediately)
                {
                    ((Character)instance.User).isDestroyingImmediately = msg.DestroyImmediately;
                    ChangeState<Corpse>(instance);
                }
            }

            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                ChangeState<Corpse>(instance);
            }
        }

        protected class Corpse : State
        {
            private static void Enter(Instance instance)
            {
                Character character = (Character)instance.User;
                // An immediate destroy skips the Dead animation and goes straight to Destroying.
                if (character.IsDestroyingImmediately)
                {
                    ChangeState<Destroying>(instance);
                }
                else if (character.HasAnim(AnimID.Dead))
                {
                    character.PlayAnim(AnimID.Dead);

                    // Move animator to a layer below all other entities
                    SpriteRenderer spriteRenderer = character.Animator.GetComponentInChildren<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sortingLayerID = -2069652311;
                    }
                }
                else
                {
                    // Without a Dead animation the corpse is removed at once instead of lingering.
                    ChangeState<Destroying>(instance);
                }
            }

            private static void Handle(Instance instance, Character.Messages.Die msg)
            {
                // A corpse lingering in its Dead animation is removed only by a
                // destroy-immediately Die.
                if (msg.DestroyImmediately)
                {
                    ((Character)instance.User).isDestroyingImmediately = msg.DestroyImmediately;
                    ChangeState<Destroying>(instance);
                }
            }
        }

        protected class Destroying : State
        {
            private static void Enter(Instance instance)
            {
                Character character = (Character)instance.User;

                // Spawn a destroy FX 
                if (!character.isDestroyingImmediately && character.destroyFXPrefab != null)
                {
                    Spawn2D<FX>(character.destroyFXPrefab, character.Root.TopDownPosition);
                }

                Destroy(character.gameObject);
            }

            /// <summary>
            /// The empty handler swallows any further Die so destruction is not restarted.
            /// </summary>
            private static void Handle(Instance instance, Character.Messages.Die msg)
            {
            }
        }

        /// <summary>
        /// Declares no handlers of its own.
        /// </summary>
        protected class ExternalControl : State
        {
        }

        /// <summary>
        /// Copies the flag, true or false, then enters Dying; Dying, Corpse and Destroying each
        /// declare their own Die handler.
        /// </summary>
        private static void Handle(Instance instance, Character.Messages.Die msg)
        {
            ((Character)instance.User).isDestroyingImmediately = msg.DestroyImmediately;
            ChangeState<Dying>(instance);
        }
    }

    /// <summary>
    /// A null GenericAnimIDToPlay means no generic animation is wanted; any non-null value moves
    /// Idle into GenericAnimation.
    /// </summary>
    public class Desired
    {
        public Enum GenericAnimIDToPlay
        {
            get;
            set;
        }
    }

    public static partial class Messages
    {
        /// <summary>
        /// Sent to a character to start dying; DestroyImmediately skips the dying and dead
        /// animations and the destroy FX.
        /// </summary>
        public struct Die
        {
            public bool DestroyImmediately;
        }
    }

    public static partial class Notify
    {
        /// <summary>
        /// Sent to notification listeners by ResetBrain each time a new brain is bound.
        /// </summary>
        public struct BrainCreated
        {
            public Character Character;
        }
        /// <summary>
        /// Sent to notification listeners on entering the Dying state.
        /// </summary>
        public struct Dying
        {
            public Character Character;
        }
    }

    protected static class TimerIDs
    {
        /// <summary>
        /// The timer ID IdleWithNoSpice starts and matches when the timer completes.
        /// </summary>
        public const string SpiceDelayComplete = "SpiceDelayComplete";
    }
}
