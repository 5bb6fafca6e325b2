/*
 * Lets a fighter burrow into the ground, where it cannot attack and incoming damage amounts are
 * zeroed, and then surface again through a short animation sequence. Burrow and Unburrow messages
 * move the state machine into Burrowing or Unburrowing. Burrowing sets IsBurrowed once its
 * animation finishes, and the Unburrow substate clears it on entry. A dirt mound effect is spawned
 * on burrow and attached to the fighter while it idles, moves or changes burrow state. It is
 * detached at other times and dissolved once the fighter strays from it. A ground slam while
 * burrowed forces the fighter to surface and then feeds a stun back in as received damage.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System;
using UnityEngine;

/// <summary>
/// The MoleHog is a Fighter who can burrow underground, making himself invulnerable to most damage.
/// </summary>
public class MoleHog : Fighter
{
    protected enum AttackAnimID
    {
        ShootRocks
    }

    /// <summary>
    /// These IDs go both to the fighter's PlayAnim and, through DirtMoundPlayAnim, to the dirt
    /// mound effect, so the fighter and the mound clips share these names.
    /// </summary>
    public enum BurrowAnimID
    {
        Burrow,
        BurrowIdle,
        BurrowMove,
        /// <summary>
        /// Only the fighter plays this one, in UnburrowTell; the mound is never sent it.
        /// </summary>
        PreUnburrow,
        Unburrow,
    }

    [Header("MoleHog")]
    [SerializeField, Tooltip("The dirt mound FX prefab to spawn when burrowing, un-burrowing, and idle.")]
    private FX dirtMoundFXPrefab = null;

    [SerializeField, Tooltip("The Rock projectile prefab to spawn when attacking.")]
    private Projectile rockProjectilePrefab = null;

    [SerializeField, Tooltip("The Node to spawn the MoleHog's projectiles from."), NotNull]
    private Node projectileSpawnNode = null;

    [SerializeField, Tooltip("The HeadingPattern to use when spawning the MoleHog's projectiles."), NotNull]
    private HeadingPattern projectileSpawnHeadingPattern = null;

    /// <summary>
    /// A value is drawn from these bounds only once, in LateInitialize, when ammo is assigned to
    /// the spawner.
    /// </summary>
    [SerializeField, Tooltip("How many projectiles to spawn per attack.")]
    private IntBounds numProjectilesToSpawn = default;

    /// <summary>
    /// Read in Unburrow.Enter: when set, and the fighter is not surfacing because of a ground slam,
    /// it sends SpawnRocks.
    /// </summary>
    [SerializeField, Tooltip("Debug hack to have this MoleHog shoot rocks as part of un-burrowing.")]
    private bool isNonAttackVersionHACK = false;

    /// <summary>
    /// Set when a ground slam lands while burrowed. It makes Unburrowing skip the tell and
    /// suppresses the rock volley. It also makes the Unburrow animation end in a stun instead of
    /// Idle, and it is cleared there.
    /// </summary>
    private bool wantsToGroundSlamStun = false;

    /// <summary>
    /// Null whenever no mound exists. DissolveDirtMound resets it so that TrySpawnDirtMound can
    /// create a new one on the next burrow.
    /// </summary>
    private MoleHogDirtMoundFX dirtMoundInstance;

    private ProjectileSpawner projectileSpawner;

    /// <summary>
    /// True from the end of the Burrow animation until the Unburrow substate is entered. While
    /// true, CanAttack returns false and damage amounts are zeroed.
    /// </summary>
    public bool IsBurrowed { get; private set; }

    public bool IsNonAttackVersionHACK => this.isNonAttackVersionHACK;

    /// <summary>
    /// A burrowed fighter idles with the BurrowIdle clip instead of the fighter's normal idle.
    /// </summary>
    protected override Enum IdleAnimID => this.IsBurrowed ? MoleHog.BurrowAnimID.BurrowIdle : base.IdleAnimID;

    public override bool CanAttack()
    {
        // A burrowed fighter never attacks, whatever the base checks would say.
        if (this.IsBurrowed)
        {
            return false;
        }

        return base.CanAttack();
    }

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // The DamageOwner wraps this fighter, so the spawned rocks carry the MoleHog as their
        // damage owner.
        this.projectileSpawner = PatternSpawner<Projectile>.SpawnOn<ProjectileSpawner>(this.projectileSpawnNode.transform, new DamageOwner(this));
        this.projectileSpawner.AssignAmmo(this.rockProjectilePrefab, this.numProjectilesToSpawn.GetRandomValueWithinBounds());
        this.projectileSpawner.ShotPattern = this.projectileSpawnHeadingPattern;
        // With looping off and no time between shots, the spawner is set up to release one volley
        // when SpawnRocks starts it.
        this.projectileSpawner.IsLooping = false;
        this.projectileSpawner.TimeBetweenShots = 0f;
    }

    protected override void CharacterBaseUpdate()
    {
        base.CharacterBaseUpdate();

        if (this.dirtMoundInstance != null)
        {
            var displacement = this.dirtMoundInstance.Root.Position - this.Root.Position;

            // To make sure we don't leave a dirtMoundInstance behind spamming the scene, check if we travel too far from it.
            const float MaxDisplacement = 1f;
            // The squared length is compared with 1 directly, which matches a distance of 1
            // because 1 squared is 1. For example, an offset of (0.8, 0.7) gives 0.64 + 0.49 =
            // 1.13, so the mound is dissolved even though each axis is under 1.
            if (displacement.sqrMagnitude > MaxDisplacement)
            {
                this.DissolveDirtMound();
            }
        }
    }

    protected void LateUpdate()
    {
        if (this.dirtMoundInstance != null)
        {
            // Sorting layer won't let us change order within the same layer, and the dirt mond and the MoleHog
            // are on the same layer. This hack won't sort by Z, but it'll at least make sure we're behind the MoleHog
            SpriteRenderer srenderer = this.dirtMoundInstance.GetComponentInChildren<SpriteRenderer>();
            srenderer.sortingOrder = srenderer.sortingOrder - 1;
        }
    }

    private void TrySpawnDirtMound()
    {
        // A dead fighter gets no new mound; an existing one is left as it is.
        if (this.IsDead)
        {
            return;
        }

        // Only one mound exists at a time, so a later burrow reuses any instance still present.
        if (this.dirtMoundInstance == null)
        {
            // The mound is spawned at the fighter's current top-down position and given a
            // back-reference to this MoleHog.
            this.dirtMoundInstance = WorldObject.Spawn2D<MoleHogDirtMoundFX>(this.dirtMoundFXPrefab, this.Root.TopDownPosition, -90f);
            this.dirtMoundInstance.OwningMoleHog = this;
        }
    }

    /// <summary>
    /// Attaching makes the mound follow Root, and detaching leaves it where it stands. With no
    /// mound this does nothing, so states can call it without checking.
    /// </summary>
    private void SetDirtMoundAttached(bool isAttached)
    {
        if (this.dirtMoundInstance != null)
        {
            if (isAttached == true)
            {
                this.dirtMoundInstance.AttachTo(this.Root, false, false);
            }
            else
            {
                this.dirtMoundInstance.Detach();
            }
        }
    }

    private void DissolveDirtMound()
    {
        if (this.dirtMoundInstance != null)
        {
            this.dirtMoundInstance.Detach();
            // The field is cleared right after Die is sent, so later calls see no mound and the
            // next burrow spawns a fresh one.
            this.dirtMoundInstance.SendMsg(new FX.Messages.Die());
            this.dirtMoundInstance = null;
        }
    }

    private void DirtMoundPlayAnim(BurrowAnimID animID)
    {
        if (this.dirtMoundInstance != null)
        {
            this.dirtMoundInstance.SendMsg(new MoleHogDirtMoundFX.Messages.PlayDirtMoundAnim() { AnimID = animID });
        }
    }

    /// <summary>
    /// Handlers at this level send Burrow and Unburrow messages into their states, start the rock
    /// volley, and zero damage while burrowed.
    /// </summary>
    protected class MoleHogStateMachine : FighterStateMachine
    {
        private static void Handle(StateMachine.Instance instance, MoleHog.Messages.Burrow msg)
        {
            StateMachine.ChangeState<MoleHogStateMachine.Burrowing>(instance);
        }

        private static void Handle(StateMachine.Instance instance, MoleHog.Messages.Unburrow msg)
        {
            StateMachine.ChangeState<MoleHogStateMachine.Unburrowing>(instance);
        }

        private static void Handle(StateMachine.Instance instance, MoleHog.Messages.SpawnRocks msg)
        {
            MoleHog owner = instance.User as MoleHog;
            // This starts the spawner built in LateInitialize, so LateInitialize must have run
            // before any SpawnRocks message arrives.
            owner.projectileSpawner.StartSpawning();
        }

        private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
        {
            MoleHog owner = instance.User as MoleHog;
            if (owner.IsBurrowed == true)
            {
                // Cancel all damage while burrowed
                msg.IncomingDamage.Info.Amount = 0f;

                // Since the MoleHog is a weirdo, he should only be vulnerable to ground slam,
                // so bust him out of his hole if he's invulnerable and takes hit with GroundSlam.
                if (msg.IncomingDamage.Info.Method == DamageInfo.DamageMethod.GroundSlam)
                {
                    // The flag must be set before the state change, because Unburrowing.Enter
                    // reads it to skip the tell.
                    owner.wantsToGroundSlamStun = true;
                    StateMachine.ChangeState<MoleHogStateMachine.Unburrowing>(instance);
                }
            }
        }

        protected class Idle : FighterStateMachine.Idle
        {
            private static void Enter(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                // Only a burrowed idle pins the mound to the fighter; Exit detaches it in either
                // case.
                if (owner.IsBurrowed == true)
                {
                    owner.SetDirtMoundAttached(true);
                    owner.DirtMoundPlayAnim(MoleHog.BurrowAnimID.BurrowIdle);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                owner.SetDirtMoundAttached(false);
            }

            protected class IdleWithNoSpice : Character.CharacterStateMachine.Idle.IdleWithNoSpice
            { }
        }

        protected class Moving : FighterStateMachine.Moving
        {
            private static void Enter(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                if (owner.IsBurrowed == true)
                {
                    // Only burrowed movement switches to BurrowMove; movement on the surface keeps
                    // the base clips.
                    owner.PlayAnim(MoleHog.BurrowAnimID.BurrowMove);
                    owner.SetDirtMoundAttached(true);
                    owner.DirtMoundPlayAnim(MoleHog.BurrowAnimID.BurrowMove);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                owner.SetDirtMoundAttached(false);
            }
        }

        /// <summary>
        /// The fighter stays here until the Burrow animation completes. IsBurrowed is only set at
        /// that point, so damage taken while digging in is not zeroed.
        /// </summary>
        protected class Burrowing : StateMachine.State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;

                // The null check lets a mound left over from an earlier burrow be reused.
                if (owner.dirtMoundInstance == null)
                {
                    owner.TrySpawnDirtMound();
                }

                owner.SetDirtMoundAttached(true);
                // The fighter is not pushable while digging in, and Exit restores this.
                owner.BipedController.IsPushable = false;
                owner.PlayAnim(MoleHog.BurrowAnimID.Burrow);
                owner.DirtMoundPlayAnim(MoleHog.BurrowAnimID.Burrow);
            }

            private static void Exit(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                owner.SetDirtMoundAttached(false);
                owner.BipedController.IsPushable = true;

                // Listeners are told on Exit, so the notification is sent whenever the state is
                // left, not only after a finished animation.
                owner.NotificationListeners.SendMessageToAll<MoleHog.Notify.BurrowActionCompleted>();
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
            {
                MoleHog owner = instance.User as MoleHog;

                owner.IsBurrowed = true;

                // Switch to Enemy Floor Safe mode so we can't fall off the floats
                Collider2D collider = owner.GetComponentInChildren<Collider2D>();
                collider.gameObject.layer = 19;

                // Because IsBurrowed is already set, the Idle or Moving state that follows picks
                // the burrowed clips and attaches the mound.
                StateMachine.ChangeState<Fighter.FighterStateMachine.AutoChangeState>(instance);
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                Fighter owner = instance.User as Fighter;
                if (msg.ReceivedDamage.Info.Reaction == DamageInfo.HitReaction.Flinch)
                {
                    // Override the reaction
                    msg.ReceivedDamage.Info.Reaction = DamageInfo.HitReaction.None;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        /// <summary>
        /// This is the parent of the UnburrowTell and Unburrow substates. The push lock and mound
        /// attachment set on Enter are undone on Exit, which also sends BurrowActionCompleted.
        /// </summary>
        protected class Unburrowing : StateMachine.State
        {
            private static void Enter(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;

                // On unburrow, re-attach the dirt mound. The dirt mound meets us in our new location,
                // then he stays there as we play the burrow/unburrow anims.
                owner.SetDirtMoundAttached(true);
                owner.BipedController.IsPushable = false;

                // If this dude was hit with groundslam, switch straight to unburrow anim
                if (owner.wantsToGroundSlamStun == true)
                {
                    // A ground slam skips the PreUnburrow warning and surfaces at once.
                    StateMachine.ChangeState<Unburrow>(instance);
                }
                else
                {
                    StateMachine.ChangeState<UnburrowTell>(instance);
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                owner.SetDirtMoundAttached(false);
                owner.BipedController.IsPushable = true;

                owner.NotificationListeners.SendMessageToAll<MoleHog.Notify.BurrowActionCompleted>();
            }

            private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
            {
                Fighter owner = instance.User as Fighter;
                if (msg.ReceivedDamage.Info.Reaction == DamageInfo.HitReaction.Flinch)
                {
                    // Override the reaction
                    msg.ReceivedDamage.Info.Reaction = DamageInfo.HitReaction.None;
                }
                StateMachine.StateNextHandler(instance, ref msg);
            }

            /// <summary>
            /// PreUnburrow plays while IsBurrowed is still true, so damage stays zeroed until the
            /// Unburrow substate is entered.
            /// </summary>
            protected class UnburrowTell : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    MoleHog owner = instance.User as MoleHog;
                    owner.PlayAnim(MoleHog.BurrowAnimID.PreUnburrow);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    StateMachine.ChangeState<Unburrow>(instance);
                }

                private static void Handle(StateMachine.Instance instance, Health.Notify.ReceivingDamage msg)
                {
                    // The message is passed on first, and the flag is read only afterward. This is
                    // because the MoleHog-level ReceivingDamage handler is where a ground slam
                    // sets the flag.
                    StateMachine.StateNextHandler(instance, ref msg);

                    // Have a special case here to allow ground slam to take us out early
                    MoleHog owner = instance.User as MoleHog;
                    if (owner.wantsToGroundSlamStun == true)
                    {
                        StateMachine.ChangeState<Unburrow>(instance);
                    }
                }
            }

            protected class Unburrow : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    MoleHog owner = instance.User as MoleHog;
                    // IsBurrowed is cleared as soon as the surfacing clip starts, so hits during
                    // Unburrow deal damage and attacks are allowed again.
                    owner.IsBurrowed = false;
                    owner.PlayAnim(MoleHog.BurrowAnimID.Unburrow);
                    owner.DirtMoundPlayAnim(MoleHog.BurrowAnimID.Unburrow);

                    // Switch Mole Hog out of floatSafe mode
                    Collider2D collider = owner.GetComponentInChildren<Collider2D>();
                    collider.gameObject.layer = 10;

                    // For debug, have this dude shoot after standing up
                    if (owner.IsNonAttackVersionHACK == true && owner.wantsToGroundSlamStun == false)
                    {
                        owner.SendMsg(new MoleHog.Messages.SpawnRocks());
                    }
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    MoleHog owner = instance.User as MoleHog;
                    if (owner.wantsToGroundSlamStun == true)
                    {
                        // End attack and send into hitstun
                        owner.wantsToGroundSlamStun = false;

                        // A fresh DamageInfo carrying a Stun reaction and the GroundSlam method is
                        // built here. It is sent straight as DamageReceived, so it never passes
                        // through the ReceivingDamage handlers and their burrow checks.
                        DamageInfo dinfo = ScriptableObject.CreateInstance<DamageInfo>();
                        dinfo.Reaction = DamageInfo.HitReaction.Stun;
                        dinfo.Method = DamageInfo.DamageMethod.GroundSlam;
                        // The hit is placed at the fighter's own position, pointing Up.
                        Damage damage = new Damage(dinfo, owner.Root.TopDownPosition, TopDown2DVector.Up);

                        owner.SendMsg(new Health.Notify.DamageReceived() { ReceivedDamage = damage });
                    }
                    else
                    {
                        // Without a ground slam, surfacing ends in Idle, which now uses the normal
                        // idle clip because IsBurrowed is false.
                        StateMachine.ChangeState<Idle>(instance);
                    }
                }
            }
        }

        /// <summary>
        /// This class is mostly responsible for showing the dirt mound on the corpse.
        /// Ideally I'd like some kind of fading feature where he dirt dissipates, but it should suffice as
        /// a quick hack to put it there.
        /// </summary>
        protected class Corpse : FighterStateMachine.Corpse
        {
            private static void Enter(StateMachine.Instance instance)
            {
                MoleHog owner = instance.User as MoleHog;
                MoleHogDirtMoundFX dirtMound = owner.dirtMoundInstance;
                // Only a fighter that died with a mound shows one on its corpse; the mound is
                // attached so that it stays with the body.
                if (dirtMound != null)
                {
                    // Override the sorting layer so the MoleHog will render on top of it.
                    // I'm going to do this after the map is baked, because otherwise the dirt will be considered on top
                    // of the MoleHog.
                    SpriteRenderer spriteRenderer = dirtMound.Animator.GetComponentInChildren<SpriteRenderer>();
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.sortingLayerID = -2069652311;
                    }

                    owner.SetDirtMoundAttached(true);
                }
            }
        }
    }
}
