/*
 * Drives a visual effect through a fixed lifecycle: Initialize, then Active with Spawning and Idle
 * nested inside it, then Dying, Dead and Destroying. Each stage plays its matching animation when
 * the prefab has one. Otherwise it moves on through particle-system exhaustion, a lifetime timer
 * or an immediate state change. Entering Active starts rumble, sound, particles and the optional
 * lifetime timer. A Die message, that timer or a finished idle animation leads toward Dying.
 * Optional chained FX spawn on entering Spawning, Dying and Destroying, and Destroying releases
 * the sound and destroys the GameObject.
 */
using System;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Serialization;

public class FX : WorldObject
{

    // Animation IDs
    protected enum AnimID
    {
        Spawn,
        IdleLoop,
        Die,
        DeadLoop
    }

    // Messages
    public static class Messages
    {
        /// <summary>
        /// Sent by Die() and by FXChain when it removes a node; Active reacts to every one, while
        /// Dying and Dead react only when DestroyImmediately is true.
        /// </summary>
        public struct Die
        {
            /// <summary>
            /// When true, Dying and Dead are skipped, OnDyingEnter is not called and Destroying
            /// spawns no chained FX.
            /// </summary>
            public bool DestroyImmediately;
        }
    }

    // Sorting layer that dead FX are moved to
    private const int DeadSortingLayerID = -2069652311;

    /// <summary>
    /// A value above zero starts the LifetimeComplete timer on entering Active; a value of exactly
    /// zero is also one of the conditions that let Idle be skipped.
    /// </summary>
    [Header("FX")]
    [SerializeField][Tooltip("If set, the number of seconds this FX will last before dying, regardless of particles or animation.")]
    private float lifetimeOverride = 0f;

    /// <summary>
    /// Only consulted in Dead, and only when a DeadLoop animation exists; false moves the first
    /// child SpriteRenderer to DeadSortingLayerID until Dead exits.
    /// </summary>
    [SerializeField][Tooltip("Flags whether or not this FX should keep its 'worldfeel' (sorting, collision, shadow, etc) when dead.")]
    private bool keepWorldfeelWhenDead = false;

    /// <summary>
    /// Played once on entering Active; the resulting instance is kept in activeSFXInstance so
    /// Destroying can deal with it.
    /// </summary>
    [SerializeField][Tooltip("SoundEffect to play when this FX becomes active.")]
    private SoundEffect activeSFX = null;

    /// <summary>
    /// True plays the sound on this FX's Root node; false plays it at Root's position at that
    /// moment.
    /// </summary>
    [SerializeField][ConditionalShow("activeSFX", true, true)][Tooltip("Flags whether the SoundEffect instance is attached to this FX or not.")]
    private bool isActiveSFXAttached = false;

    /// <summary>
    /// When false, Destroying unparents the sound instance instead of stopping it.
    /// </summary>
    [SerializeField][ConditionalShow("activeSFX", true, true)][Tooltip("Flags whether to stop the SoundEffect instance when this FX is destroyed or not.")]
    private bool stopActiveSFXOnDestroy = false;

    /// <summary>
    /// The Spawning entry uses its configured attach mode, while the Dying and Destroying entries
    /// are always spawned detached.
    /// </summary>
    [SerializeField][Tooltip("FX to spawn at various points in the FX lifecycle.")]
    private ChainedFX chainedFX = new ChainedFX();

    [SerializeField]
    [BackingFieldTooltip]
    private RumbleInfo rumble = null;

    /// <summary>
    /// Written only by Active's Enter and Exit; IsAlive exposes it read-only to other classes.
    /// </summary>
    private bool isAlive = false;
    /// <summary>
    /// Copied from a Die message; Dying, Dead and Destroying each read it to decide whether to skip
    /// their own work.
    /// </summary>
    private bool isDestroyingImmediately = false;

    // We manually set orphaned FX to layers that would not show for better performance, but we must
    // record their original layer and set it back at the end of their lifetime or else they will
    // not be pooled properly.
    private bool wasSortingLayerAdjustedForDeath = false;
    /// <summary>
    /// Meaningful only while wasSortingLayerAdjustedForDeath is true; Dead.Exit writes it back to
    /// the renderer.
    /// </summary>
    private int sortingLayerBeforeDeath = -1;

    /// <summary>
    /// Filled once in Initialize from this object and its active children at that time; systems
    /// added later are not tracked.
    /// </summary>
    private ParticleSystem[] particleSystems;
    /// <summary>
    /// Null until Active plays activeSFX; Destroying either stops it or unparents it.
    /// </summary>
    private SoundInstance activeSFXInstance = null;

    // Public Properties
    public RumbleInfo Rumble { get { return this.rumble; } }

    public bool IsAlive
    {
        get { return this.isAlive; }
        private set { this.isAlive = value; }
    }

    /// <summary>
    /// The effect depends on the current state: Active moves to Dying, Dying and Dead act only when
    /// dieImmediately is true, and Initialize and Destroying declare no handler for it.
    /// </summary>
    public void Die(bool dieImmediately)
    {
        this.SendMsg(new Messages.Die { DestroyImmediately = dieImmediately });
    }

    // Protected Properties
    protected float LifetimeOverride
    {
        get { return this.lifetimeOverride; }
        set { this.lifetimeOverride = value; }
    }

    protected bool KeepWorldfeelWhenDead { get { return this.keepWorldfeelWhenDead; } }

    protected bool IsDestroyingImmediately { get { return this.isDestroyingImmediately; } }

    /// <summary>
    /// True when there is neither a Spawn animation nor any non-looping particle system, so
    /// Spawning hands over to Idle at once; derived types may override.
    /// </summary>
    protected virtual bool ShouldFastForwardSpawn
    {
        get
        {
            return !this.HasAnim(AnimID.Spawn) && !this.HasAnySpawnParticleSystems;
        }
    }

    /// <summary>
    /// True when nothing would keep Idle running: no IdleLoop animation, no looping particle system
    /// and no lifetime override, so Idle goes straight to Dying.
    /// </summary>
    protected virtual bool ShouldFastForwardIdle
    {
        get
        {
            return !this.HasAnim(AnimID.IdleLoop)
                && !this.HasAnyIdleParticleSystems
                && Mathf.Approximately(this.LifetimeOverride, 0f);
        }
    }

    /// <summary>
    /// Non-looping systems count as spawn particles here; looping ones count as idle particles in
    /// the property below.
    /// </summary>
    protected bool HasAnySpawnParticleSystems
    {
        get { return this.HasParticleSystemWithLoopProperty(false); }
    }

    protected bool HasAnyIdleParticleSystems
    {
        get { return this.HasParticleSystemWithLoopProperty(true); }
    }

    protected ChainedFX ChainFX { get { return this.chainedFX; } }

    /// <summary>
    /// Set when Spawning exits, whether it ran fully or was fast-forwarded.
    /// </summary>
    protected bool HasSpawned { get; private set; }

    #region Messages
    #endregion

    /// <summary>
    /// particleSystems is gathered after base initialization, so it is in place before any state
    /// handler reads it.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        // Find particle systems
        this.particleSystems = this.transform.GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Makes sure a child named Particle Systems exists under this transform.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        this.transform.FindOrCreateChild("Particle Systems");
    }

    /// <summary>
    /// A missing or empty list counts as exhausted, so Spawning without a Spawn animation leaves on
    /// its first Update; otherwise every system must report exhausted.
    /// </summary>
    protected bool AreParticleSystemsExhausted()
    {
        if (this.particleSystems == null || this.particleSystems.Length == 0)
        {
            return true;
        }

        for (int idx = 0; idx < this.particleSystems.Length; idx++)
        {
            if (!this.particleSystems[idx].IsExhausted())
            {
                return false;
            }
        }

        return true;
    }

    // Begins playing all child particle systems, as recorded by the Initialize method
    protected void PlayParticleSystems()
    {
        if (this.particleSystems == null)
        {
            Debug.LogErrorFormat("FX [{0}] attempted to Play a null list of particle systems.", this.gameObject.name);
        }

        foreach (ParticleSystem system in this.particleSystems)
        {
            if (system == null)
            {
                Debug.LogErrorFormat("Attempted to play a null particleSystem on FX [{0}]", this.gameObject.name);
            }

            // Particle Systems with defined "Loop" values but false "play on awake" are treated as though they should play on awake
            var main = system.main;
            main.playOnAwake |= main.loop;

            system.Play();
        }
    }

    // Some FX can spawn other FX (for wind or anything else sequenced that doesn't already animate)
    protected virtual FX SpawnChainedFX(FX chainedFX, Node spawnNode = null, ChainedFX.AttachMode attachMode = ChainedFX.AttachMode.Detached, float faceHeading = -90f)
    {
        if (spawnNode == null)
        {
            // If the spawn node was null, then use Root
            spawnNode = this.Root;
        }

        FX spawnedFX = this.SpawnChainedFX(chainedFX, spawnNode.TopDownPosition, faceHeading);

        if (attachMode == ChainedFX.AttachMode.Attached)
        {
            spawnedFX.AttachTo(spawnNode);
        }

        return spawnedFX;
    }

    /// <summary>
    /// AOE prefabs go through AOE.Spawn and need this FX to implement IDamageOwnerCarrier to supply
    /// an owner; without one a message is logged and null is returned. Every other prefab uses
    /// WorldObject.Spawn2D.
    /// </summary>
    protected FX SpawnChainedFX(FX fxPrefab, TopDown2DVector spawnPosition, float faceHeading = -90f)
    {
        FX spawnedFX = null;

        // As we're trying to spawn a specific type (instead of using Spawn2D<FX>), check if this type uses a special spawning method
        AOE aoe = fxPrefab as AOE;
        if (aoe != null)
        {
            // Special-case AOE to require a Damage Owner, pulled from this FX
            IDamageOwnerCarrier ownerCarrier = this as IDamageOwnerCarrier;
            if (ownerCarrier != null)
            {
                DamageOwner owner = ownerCarrier.DamageOwner;
                spawnedFX = AOE.Spawn(aoe, spawnPosition, owner, faceHeading);
            }
            else
            {
                Debug.LogFormat(
                    "Tried to spawn an AOE as a chained FX, but the source FX does not carry a DamageOwner.\n" +
                    "This FX ({0}) must be a type that implements IDamageOwner.",
                    this.name);
            }
        }
        else
        {
            // Spawn an FX2D as our default object type
            spawnedFX = WorldObject.Spawn2D(fxPrefab, spawnPosition, faceHeading);
        }

        return spawnedFX;
    }

    /// <summary>
    /// Hook for derived types, called by Dying.Enter after the immediate-destroy check and before
    /// the dying chained FX and Die animation.
    /// </summary>
    protected virtual void OnDyingEnter()
    {
    }

    #region Messages
    #endregion

    /// <summary>
    /// Returns true at the first system whose main.loop equals doesLoop, and false when no systems
    /// were found.
    /// </summary>
    private bool HasParticleSystemWithLoopProperty(bool doesLoop)
    {
        if (this.particleSystems == null || this.particleSystems.Length == 0)
        {
            return false;
        }
        for (int systemIdx = 0; systemIdx < this.particleSystems.Length; systemIdx++)
        {
            if (particleSystems[systemIdx].main.loop == doesLoop)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each state's static Enter, Exit and Handle methods receive the state machine Instance, whose
    /// User is cast back to the owning FX.
    /// </summary>
    protected class FXStateMachine : StateMachine
    {
        // States
        [State.InitialState]
        protected class Initialize : State
        {
            /// <summary>
            /// StateNextHandler runs before the switch, so a derived Initialize handler finishes
            /// before Active is entered.
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                StateNextHandler(instance, ref msg);  // Allows derived types to have their own Initialize script

                ChangeState<Active>(instance);
            }
        }

        protected class Active : State
        {
            /// <summary>
            /// Starts rumble, sound, particles and the lifetime timer, in that order, and then
            /// enters Spawning straight away.
            /// </summary>
            private static void Enter(Instance instance)
            {
                FX fx = (FX)instance.User;
                fx.isAlive = true;

                if (fx.Rumble != null)
                {
                    RumbleManager.Instance.StartRumble(fx.transform.position, fx.Rumble);
                }

                if (fx.activeSFX != null)
                {
                    if (fx.isActiveSFXAttached)
                    {
                        fx.activeSFXInstance = SoundManager.Instance.PlaySoundOn(fx.activeSFX, fx, NodeID.Root);
                    }
                    else
                    {
                        fx.activeSFXInstance = SoundManager.Instance.PlaySoundAt(fx.activeSFX, fx.Root.TopDownPosition);
                    }
                }

                if (fx.particleSystems != null)
                {
                    fx.PlayParticleSystems();
                }

                // An override of zero or below starts no timer.
                if (fx.LifetimeOverride > 0f)
                {
                    fx.Timers.StartTimer(TimerIDs.LifetimeComplete, fx.LifetimeOverride);
                }

                ChangeState<Spawning>(instance);
            }

            private static void Exit(Instance instance)
            {
                FX fx = (FX)instance.User;
                fx.isAlive = false;
            }

            /// <summary>
            /// The flag is stored before the change because Dying.Enter and Dead.Enter read it to
            /// decide whether to skip.
            /// </summary>
            private static void Handle(Instance instance, Messages.Die msg)
            {
                FX fx = (FX)instance.User;
                fx.isDestroyingImmediately = msg.DestroyImmediately;

                ChangeState<Dying>(instance);
            }

            /// <summary>
            /// Other timer IDs cause no state change here, and every TimerCompleted message,
            /// LifetimeComplete included, is still passed on through StateNextHandler.
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.LifetimeComplete)
                {
                    ChangeState<Dying>(instance);
                }

                StateNextHandler(instance, ref msg);
            }

            protected class Spawning : State
            {
                /// <summary>
                /// The spawning chained FX is created before the fast-forward check, so it appears
                /// even when Spawning is skipped.
                /// </summary>
                private static void Enter(Instance instance)
                {
                    FX fx = (FX)instance.User;

                    FX spawningFX = fx.chainedFX.Spawning;
                    if (spawningFX != null)
                    {
                        fx.SpawnChainedFX(spawningFX, fx.chainedFX.SpawningFXNode, fx.chainedFX.SpawningAttachMode);
                    }

                    if (fx.ShouldFastForwardSpawn)
                    {
                        ChangeState<Idle>(instance);
                        return;
                    }

                    if (fx.HasAnim(AnimID.Spawn))
                    {
                        fx.PlayAnim(AnimID.Spawn);
                    }
                }

                private static void Exit(Instance instance)
                {
                    FX fx = (FX)instance.User;
                    fx.HasSpawned = true;
                }

                private static void Handle(Instance instance, CommonMessages.Update msg)
                {
                    FX fx = (FX)instance.User;

                    // There's no reason to specifically carry particlesystem spawning onto the next state if it has idle particle systems
                    // as the idle would just handle it.

                    if (fx.HasAnim(AnimID.Spawn))
                    {
                        // We don't want to switch to the idle if there is currently a spawn animation playing, even if the particles are exhausted
                        StateNextHandler(instance, ref msg);
                        return;
                    }

                    if (fx.AreParticleSystemsExhausted())
                    {
                        // Spawn particle systems may exist only to seed the Idle particles that are very brief. Therefore it's a good idea to
                        // move into the next State anyway
                        ChangeState<Idle>(instance);
                    }

                    StateNextHandler(instance, ref msg);
                }

                /// <summary>
                /// Any AnimationCompleted ends Spawning, which in turn sets HasSpawned on exit.
                /// </summary>
                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    ChangeState<Idle>(instance);
                }
            }

            protected class Idle : State
            {
                private static void Enter(Instance instance)
                {
                    FX fx = (FX)instance.User;

                    // For example, no IdleLoop, only non-looping particles and LifetimeOverride 0
                    // go straight to Dying; with LifetimeOverride 2, the FX stays here until
                    // LifetimeComplete fires.
                    if (fx.ShouldFastForwardIdle)
                    {
                        ChangeState<Dying>(instance);
                        return;
                    }

                    if (fx.HasAnim(AnimID.IdleLoop))
                    {
                        fx.PlayAnim(AnimID.IdleLoop);
                    }
                }


                private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // FX are not designed to have a non-looping idle animation, since they don't otherwise have an "end" until they're destroyed.
                    // Playing debug messages about this since it might be a problem, but architecturally it shouldn't crash.
                    Debug.LogFormat("FX [{0}] received AnimComplete during Idle. Idle is designed to be looping. If you want a fixed duration animation, use Spawning.", (FX)instance.User);
                    ChangeState<Dying>(instance);
                }
            }
        }

        protected class Dying : State
        {
            private static void Enter(Instance instance)
            {
                FX fx = (FX)instance.User;

                // IsDestroyingImmediately is set only by a Die message; when it is set, neither
                // OnDyingEnter nor the dying chained FX run.
                if (fx.IsDestroyingImmediately)
                {
                    // Skip Dying
                    ChangeState<Dead>(instance);
                    return;
                }

                fx.OnDyingEnter();

                FX dyingFX = fx.chainedFX.Dying;
                if (dyingFX != null)
                {
                    fx.SpawnChainedFX(dyingFX, fx.chainedFX.DyingFXNode, ChainedFX.AttachMode.Detached);
                }

                // Without a Die animation, Dead follows at once; otherwise Dead waits for
                // AnimationCompleted.
                if (fx.HasAnim(AnimID.Die))
                {
                    fx.PlayAnim(AnimID.Die);
                }
                else
                {
                    ChangeState<Dead>(instance);
                }
            }

            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                ChangeState<Dead>(instance);
            }

            /// <summary>
            /// A non-immediate Die is ignored here, since dying is already under way.
            /// </summary>
            private static void Handle(Instance instance, Messages.Die msg)
            {
                if (msg.DestroyImmediately)
                {
                    FX fx = (FX)instance.User;
                    fx.isDestroyingImmediately = msg.DestroyImmediately;

                    ChangeState<Dead>(instance);
                }
            }
        }

        protected class Dead : State
        {
            private static void Enter(Instance instance)
            {
                FX fx = (FX)instance.User;

                if (fx.IsDestroyingImmediately)
                {
                    // Skip Dead State
                    ChangeState<Destroying>(instance);
                    return;
                }

                // Dead lingers only when a DeadLoop animation exists, and then stays until an
                // immediate Die arrives.
                if (fx.HasAnim(AnimID.DeadLoop))
                {
                    fx.PlayAnim(AnimID.DeadLoop);

                    // Since FX may be pooled from a variety of different sortinglayers, and dying FX can get in the way of the new FX, we
                    // fix their sorting layer after death to a "lowest" layer
                    if (fx.KeepWorldfeelWhenDead == false)
                    {
                        // Only the first SpriteRenderer under the Animator is moved, and its
                        // previous layer is recorded so Dead.Exit can put it back.
                        SpriteRenderer parentRenderer = fx.Animator.GetComponentInChildren<SpriteRenderer>();
                        if (parentRenderer != null)
                        {
                            fx.wasSortingLayerAdjustedForDeath = true;
                            fx.sortingLayerBeforeDeath = parentRenderer.sortingLayerID;
                            parentRenderer.sortingLayerID = DeadSortingLayerID;
                        }
                    }
                }
                else
                {
                    // Dead State doesn't do anything, so destroy
                    ChangeState<Destroying>(instance);
                }
            }

            private static void Exit(Instance instance)
            {
                FX fx = (FX)instance.User;
                // The flag is cleared first so the restore happens once per death.
                if (fx.wasSortingLayerAdjustedForDeath == true)
                {
                    fx.wasSortingLayerAdjustedForDeath = false;
                    SpriteRenderer parentRenderer = fx.Animator.GetComponentInChildren<SpriteRenderer>();
                    if (parentRenderer != null)
                    {
                        parentRenderer.sortingLayerID = fx.sortingLayerBeforeDeath;
                    }
                }
            }

            private static void Handle(Instance instance, Messages.Die msg)
            {
                if (msg.DestroyImmediately)
                {
                    FX fx = (FX)instance.User;
                    fx.isDestroyingImmediately = msg.DestroyImmediately;

                    ChangeState<Destroying>(instance);
                }
            }
        }

        protected class Destroying : State
        {
            private static void Enter(Instance instance)
            {
                FX fx = (FX)instance.User;

                // An immediate destroy also skips the destroying chained FX.
                if (fx.IsDestroyingImmediately == false)
                {
                    FX destroyingFX = fx.chainedFX.Destroying;
                    if (destroyingFX != null)
                    {
                        fx.SpawnChainedFX(destroyingFX, fx.chainedFX.DestroyingFXNode, ChainedFX.AttachMode.Detached);
                    }
                }

                // The sound is either stopped or unparented, so that destroying this GameObject,
                // which in Unity also destroys its children, does not take the sound instance with
                // it.
                if (fx.activeSFXInstance != null)
                {
                    if (fx.stopActiveSFXOnDestroy)
                    {
                        fx.activeSFXInstance.Stop();
                    }
                    else
                    {
                        fx.activeSFXInstance.transform.SetParent(null);
                    }
                }

                Destroy(fx.gameObject);
            }
        }
    }

    /// <summary>
    /// This ID is shared by Active.Enter, which starts the timer, and Active's TimerCompleted
    /// handler, which watches for it.
    /// </summary>
    protected static class TimerIDs
    {
        public const string LifetimeComplete = "LifetimeComplete";
    }

    /// <summary>
    /// Serialized settings for up to three follow-up FX: one for entering Spawning, one for Dying
    /// and one for Destroying, each with an optional node to spawn from, with Root used when the
    /// node is null.
    /// </summary>
    [Serializable]
    public class ChainedFX
    {
        public enum AttachMode
        {
            Detached,
            Attached
        }

        [SerializeField]
        [BackingFieldTooltip]
        private FX spawning = null;

        [SerializeField]
        [BackingFieldTooltip]
        private Node spawningFXNode = null;

        /// <summary>
        /// Applies only to the Spawning FX.
        /// </summary>
        [SerializeField]
        [BackingFieldTooltip]
        private AttachMode attachMode = AttachMode.Detached;

        [SerializeField]
        [BackingFieldTooltip]
        private FX dying = null;

        [SerializeField]
        [BackingFieldTooltip]
        private Node dyingFXNode = null;

        /// <summary>
        /// FormerlySerializedAs lets values saved under the field name die load into this field.
        /// </summary>
        [SerializeField]
        [BackingFieldTooltip]
        [FormerlySerializedAs("die")]
        private FX destroying = null;

        [SerializeField]
        [BackingFieldTooltip]
        private Node destroyingFXNode = null;

        public FX Spawning { get { return this.spawning; } set { this.spawning = value; } }

        public FX Dying { get { return this.dying; } set { this.dying = value; } }

        public FX Destroying { get { return this.destroying; } set { this.destroying = value; } }

        public Node SpawningFXNode { get { return this.spawningFXNode; } set { this.spawningFXNode = value; } }

        public Node DyingFXNode { get { return this.dyingFXNode; } set { this.dyingFXNode = value; } }

        public Node DestroyingFXNode { get { return this.destroyingFXNode; } set { this.destroyingFXNode = value; } }

        public AttachMode SpawningAttachMode { get { return this.attachMode; } set { this.attachMode = value; } }
    }
}
