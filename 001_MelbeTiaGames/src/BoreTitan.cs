using UnityEngine;
using DG.Tweening;
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using System;

/// <summary>
/// Boss fight with a titan that is chained to an anchor point
/// </summary>
public partial class BoreTitan : Boss {
    [Header("BoreTitan")]
    [NotNull]
    [SerializeField]
    [Tooltip("A prefab for chain, which is spawned each time the boss initializes, connecting the BoreTitan to an anchor point")]
    private BoreTitanChain boreTitanChainPrefab;


    [NotNull]
    [SerializeField]
    [Tooltip("Special FX to show on impacts when the boss runs into a wall")]
    private FX stampedeHitWallFXPrefab;

    [NotNull]
    [SerializeField]
    [Tooltip("xxxBET Prefab for the AOE when the boss slams on the ground")]
    private AOE bodySlamAOEPrefab;


    [NotNull]
    [SerializeField]
    [Tooltip("xxxBET Rumble to play when the boss is vacuuming")]
    private RumbleInfo vacuumRumble;

    [NotNull]
    [SerializeField]
    [Tooltip("xxxBET Start sound of the vacuuming")]
    private SoundEffect vacuumStartSFX;

    [NotNull]
    [SerializeField]
    [Tooltip("xxxBET End sound of the vacuuming")]
    private SoundEffect vacuumEndSFX;


    // ---------------------------------------------------


    private BoreTitanBossEncounter cachedBoreTitanBossEncounter;


    private BoreTitanChain boreTitanChain;
    private BoreTitanAnchor boreTitanAnchor;

    private Controller2DAttractor vacuumAttractor;
    private RumbleSource vacuumRumbleInstance;
    private SoundInstance activeVacuumSFX;
    private float originalVacuumStrength;


    // ---------------------------------------------------


    /// <summary>
    /// Gets the BossEncounter typed as a BoreTitanBossEncounter
    /// </summary>
    public BoreTitanBossEncounter BoreTitanBossEncounter {
        get {
            return base.BossEncounter as BoreTitanBossEncounter;
        }
    }

    /// <summary>
    /// Gets the node where the tail chain attaches to the boss
    /// </summary>
    public Node TailChainAttachNode {
        get {
            return FindNodeByID(NodeID.Attach0);
        }
    }

    /// <summary>
    /// Gets the boss' chain anchor node, which tethers the boss and should be destroyed to free the boss
    /// </summary>
    public BoreTitanAnchor BoreTitanAnchor {
        get {
            return boreTitanAnchor;
        }
    }

    /// <summary>
    /// Gets which stage the boss is in (basically corresponds to how many attacks they've done)
    /// </summary>
    public int Stage {
        get {
            return ((BrainAIBoreTitan)Brain).Stage;
        }
    }

    /// <summary>
    /// Gets the home position, three tiles south of the chain's anchor point.
    /// </summary>
    public TopDown2DVector HomePosition {
        get {
            // Worked number: with a TileSize.y of 16 the boss sits 48 units south of the anchor
            // point; both chomp lunges are measured from this spot, not from the boss's current
            // position.
            return BoreTitanBossEncounter.BoreTitanChainAnchorPoint.TopDownPosition + TopDown2DVector.South * (Consts.TileSize.y * 3);
        }
    }

    private bool IsInTutorial {
        get {
            return !Singleton<ApplicationManager>.Instance.CurrentSaveGameData.TutorialProgress.GetBool(Singleton<SaveGameKeyLibrary>.Instance.HasCompletedTutorial, false);
        }
    }

    public bool IsVacuumAttack(Enum attackType) {
        return attackType.Equals(AttackType.Special3);
    }

    public bool IsChompAttack(Enum attackType) {
        return attackType.Equals(AttackType.Special1);
    }

    protected override void LateInitialize() {
        base.LateInitialize();

        // Add glowing sprites
        this.RenderersToGlow.Add(this.Animator.GetComponent<SpriteRenderer>());

        // Place the boss at home position
        SnapTo2D(this.HomePosition);

        // Create our anchor chain
        this.boreTitanChain = WorldObject.Spawn2D<BoreTitanChain>(this.boreTitanChainPrefab, this.BoreTitanBossEncounter.BoreTitanChainAnchorPoint.TopDownPosition, -90f);
        this.boreTitanChain.BoreTitan = this;
        this.boreTitanChain.OnNodeAdded += this.OnChainNodeAdded;

        // Set up our vacuum attractor. We disable it at startup
        this.vacuumAttractor = this.GetExpectedComponentInChildren<Controller2DAttractor>();
        // Captured once, before any tutorial boost, so the 1.15 and 1.3 multipliers always scale
        // the base strength and never compound across vacuum attacks.
        this.originalVacuumStrength = this.vacuumAttractor.Strength;
        // Disabling here also makes the rigidbody non-kinematic, and no rumble is destroyed
        // because none exists yet.
        this.SetVacuumEnabled(false);

        Trigger rockSmashTrigger = this.GetExpectedComponentInChildren<Trigger>();
        rockSmashTrigger.EnterEvent.AddListener(this.OnRockSmashTriggerEnter);
    }

    private void OnChainNodeAdded(FX node) {
        // The chain reports every node it adds; only the anchor node is kept, and every node, the
        // anchor included, has its sprite added to the glow list.
        if (node is BoreTitanAnchor) {
            this.boreTitanAnchor = (BoreTitanAnchor)node;
        }
        this.RenderersToGlow.Add(node.Animator.GetComponent<SpriteRenderer>());
    }

    private void OnRockSmashTriggerEnter(Collider2D otherCollider) {
        Doodad otherDoodad = otherCollider.GetMasterWorldObject() as Doodad;
        if (otherDoodad == null) {
            return;
        }
    }

    private void SetVacuumEnabled(bool isEnabled) {
        // The attractor pulls only while its GameObject is active, so this toggle is what starts
        // and stops the pull.
        this.vacuumAttractor.gameObject.SetActive(isEnabled);

        // If we're vacuuming, make it so we can't be affected by gravity.
        Rigidbody2D parentRigidbody = this.GetComponent<Rigidbody2D>();
        if (parentRigidbody != null) {
            // Kinematic while vacuuming keeps the boss's own body from being moved by physics
            // during the pull.
            parentRigidbody.isKinematic = isEnabled;
        }

        // For rumble, we need to actually spawn an object to do it
        if (isEnabled) {
            this.vacuumRumbleInstance = Singleton<RumbleManager>.Instance.StartRumble(this.vacuumAttractor.transform.position, this.vacuumRumble);
        } else {
            if (this.vacuumRumbleInstance != null) {
                // The handle is not cleared after destroying, so a second disable would call
                // Destroy on the same rumble object again.
                UnityEngine.Object.Destroy(this.vacuumRumbleInstance.gameObject);
            }
        }
    }

    private void SetInvincibleForTutorial() {
        // Both the boss and its anchor are set to the same tutorial flag, since damage to the boss
        // only arrives through the anchor.
        this.HealthUser.SetInvincible(this.IsInTutorial);
        this.BoreTitanAnchor.HealthUser.SetInvincible(this.IsInTutorial);
    }

    private void IncreaseVacuumDurationForTutorial() {
        // Applies only in the tutorial and only below two thirds health; otherwise the default
        // attack timer and original strength remain as set earlier.
        if (this.IsInTutorial && this.CurrentHealthPercentage < 0.667f) {
            // Restarting "AttackComplete" with 8 seconds lengthens the vacuum attack beyond its
            // normal duration.
            this.Timers.StartTimer("AttackComplete", 8f);

            // Vacuum pulls harder (115 % strength), and harder still below half health (130 % strength)
            this.vacuumAttractor.Strength = this.originalVacuumStrength * 1.15f;
            // Worked number: at 40 % health the first assignment gives 115 % and this one
            // overwrites it to 130 % of the original strength.
            if (this.CurrentHealthPercentage < 1f/2f) {
                this.vacuumAttractor.Strength = this.originalVacuumStrength * 1.3f;
            }
        }
    }

    protected class BoreTitanStateMachine : Boss.BossStateMachine {
        /// <summary>
        /// Override HandleMessage for the ReceivingDamage state to deny all damage that doesn't hit the anchor
        /// </summary>
        private static void Handle(Instance instance, Health.Notify.ReceivingDamage msg) {
            // The base handling runs first, so the denial below overrides whatever the default
            // ReceivingDamage logic decided.
            StateNextHandler(instance, ref msg);

            // Deny damage unless it's from the anchor
            if (!(msg.IncomingDamage.HitCollider.GetMasterWorldObject() is BoreTitanAnchor)) {
                msg.IncomingDamage.IsDenied = true;
            }
        }

        /// <summary>
        /// Override HandleMessage for the DamageSent state to make it so the player takes more damage during the tutorial
        /// </summary>
        private static void Handle(Instance instance, Health.Notify.DamageSent msg) {
            StateNextHandler(instance, ref msg);

            BoreTitan boss = (BoreTitan)instance.User;
            if (boss.IsInTutorial) {
                // Worked number: a 10 damage hit sent by the boss lands as 15 on the player while
                // the tutorial is unfinished.
                msg.SentDamage.Info.Amount *= 1.5f;
            }
        }

        /// <summary>
        /// State for this boss' intro
        /// </summary>
        protected class BossIntro : Boss.BossStateMachine.BossIntro {
            private static void Enter(Instance instance) {
                BoreTitan boreTitan = (BoreTitan)instance.User;

                // Set our first cinematic animation and our anchor's
                boreTitan.PlayAnim(AnimID.CineIdleLoop);
                // The anchor switches to its cinematic idle alongside the boss for the length of
                // the intro.
                boreTitan.boreTitanAnchor.SendMsg(new BoreTitanAnchor.Messages.SetSlowIdle() { IsSlowIdling = true });
            }

            /// <summary>
            /// Apply the tutorial invincibility when the intro ends
            /// </summary>
            private static void Exit(Instance instance) {
                ((BoreTitan)instance.User).SetInvincibleForTutorial();
            }

            /// <summary>
            /// Left empty so the StartIntro message is consumed here and not passed on to the base
            /// intro handling.
            /// </summary>
            private static void Handle(Instance instance, Boss.Messages.StartIntro msg) {
            }
        }

        protected class Moving : Fighter.FighterStateMachine.Moving {
        }

        protected class Attacking : Fighter.FighterStateMachine.Attacking {
            // For the exiting logic, we don't have to worry about attack type since the attacks are so distinct. We could use the attack
            // enum to float around but it's not particularly useful here.
            private static void Exit(Instance instance) {
                // Runs on every way out of Attacking, so a vacuum loop sound cannot outlive the
                // attack even if Execute is skipped or cut short.
                BoreTitan boreTitan = (BoreTitan)instance.User;

                // Stop vaccuum sound if it's playing
                if (boreTitan.activeVacuumSFX != null) {
                    boreTitan.activeVacuumSFX.Stop();
                    boreTitan.activeVacuumSFX = null;
                }
            }

            protected class AttackBasic : Fighter.FighterStateMachine.Attacking.AttackBasic {
                private static void Handle(Instance instance, BoreTitan.Messages.HandleBodySlamImpact msg) {
                    BoreTitan boreTitan = (BoreTitan)instance.User;

                    // Send to self for FX
                    boreTitan.NotificationListeners.SendMessageToAll(new BoreTitan.Notify.BodySlamImpacted());

                    // Spawn our AOE
                    TopDown2DVector spawnPosition = boreTitan.Root.TopDownPosition;
                    // The AOE is owned by the boss, so its damage is credited to the boss rather
                    // than to the spawned area object.
                    AOE.Spawn(boreTitan.bodySlamAOEPrefab, spawnPosition, new DamageOwner(boreTitan), -90f);
                }
            }

            protected class ThreePartDash : Fighter.FighterStateMachine.Attacking.ThreePartDash {
                protected class WarmUp : Fighter.FighterStateMachine.Attacking.ThreePartDash.WarmUp {
                    private static void Enter(Instance instance) {
                        BoreTitan boreTitan = (BoreTitan)instance.User;

                        // Vacuum attack triggers a sound
                        if (boreTitan.IsVacuumAttack(boreTitan.CurrentAttackType)) {
                            boreTitan.activeVacuumSFX = Singleton<SoundManager>.Instance.PlaySoundOn(boreTitan.vacuumStartSFX, boreTitan, NodeID.Root);
                        }

                        // Chomp attack pulls back first so it looks like it's preparing for an aggressive lunge
                        if (boreTitan.IsChompAttack(boreTitan.CurrentAttackType)) {
                            Vector2 direction = boreTitan.WantsTo.FaceDirection;
                            // Negative one tile: the boss moves one tile back from home, against
                            // its facing, before lunging.
                            int DistanceUntilRetraction = Consts.TileSize.x * -1;
                            // Worked number: facing east with a 16 unit tile, the target is 16
                            // units west of HomePosition.
                            TopDown2DVector targetPosition = boreTitan.HomePosition + new TopDown2DVector(direction * DistanceUntilRetraction);
                            boreTitan.BipedController.LerpToPosition(targetPosition, 0.5f, Ease.OutCirc);
                        }
                    }
                }

                protected class Execute : Fighter.FighterStateMachine.Attacking.ThreePartDash.Execute {
                    /// <summary>
                    /// Start the vacuum or the chomp lunge, depending on the type of attack
                    /// </summary>
                    private static void Enter(Instance instance) {
                        BoreTitan boreTitan = (BoreTitan)instance.User;

                        // Turn the vacuum on
                        if (boreTitan.IsVacuumAttack(boreTitan.CurrentAttackType)) {
                            // Must run before enabling the vacuum so that the strength boost is
                            // already in place when the attractor activates.
                            boreTitan.IncreaseVacuumDurationForTutorial();
                            boreTitan.SetVacuumEnabled(true);
                        } else if (boreTitan.IsChompAttack(boreTitan.CurrentAttackType)) {
                            float attackDuration = boreTitan.GetCurrentAttackDuration();
                            Vector2 direction = boreTitan.BipedController.MoveDirection;
                            // Worked number: with a 16 unit tile the lunge ends 152 units from
                            // home along the move direction, eased in over the current attack
                            // duration.
                            float distanceTillReversing = Consts.TileSize.x * 9.5f;
                            TopDown2DVector targetPosition = boreTitan.HomePosition + new TopDown2DVector(direction * distanceTillReversing);
                            boreTitan.BipedController.LerpToPosition(targetPosition, attackDuration, Ease.InBack);
                        }
                    }

                    /// <summary>
                    /// Turn the vacuum off and play its end sound when the vacuum attack ends
                    /// </summary>
                    private static void Exit(Instance instance) {
                        BoreTitan boreTitan = (BoreTitan)instance.User;

                        if (boreTitan.IsVacuumAttack(boreTitan.CurrentAttackType)) {
                            boreTitan.SetVacuumEnabled(false);

                            // Stop vacuum loop and play vacuum sfx
                            if (boreTitan.activeVacuumSFX != null) {
                                boreTitan.activeVacuumSFX.Stop();
                                boreTitan.activeVacuumSFX = null;
                                Singleton<SoundManager>.Instance.PlaySoundOn(boreTitan.vacuumEndSFX, boreTitan, NodeID.Root);
                            }
                        }
                    }

                    /// <summary>
                    /// During the vacuum attack, hitting a character ends the attack shortly after; otherwise the damage is handled as normal
                    /// </summary>
                    private static void Handle(Instance instance, Health.Notify.DamageAccepted msg) {
                        BoreTitan boreTitan = (BoreTitan)instance.User;
                        // Hitting a character cuts the vacuum short after 0.25 seconds, and that
                        // hit skips the default DamageAccepted handling.
                        if (boreTitan.IsVacuumAttack(boreTitan.CurrentAttackType) && msg.Victim is Character) {
                            boreTitan.Timers.StartTimer("AttackComplete", 0.25f);
                        } else {
                            StateNextHandler(instance, ref msg);
                        }
                    }

                    /// <summary>
                    /// Passes straight to the base, skipping the denial in the outer state.
                    /// </summary>
                    private static void Handle(Instance instance, Health.Notify.ReceivingDamage msg) {
                        StateNextHandler(instance, ref msg);
                    }
                }

                protected class Stop : Fighter.FighterStateMachine.Attacking.ThreePartDash.Stop {
                    /// <summary>
                    /// For the chomp attack, cast rays forward and show impact FX where they hit walls
                    /// </summary>
                    private static void Enter(Instance instance) {
                        BoreTitan boreTitan = (BoreTitan)instance.User;

                        // For the chomp attack, check for walls
                        if (boreTitan.IsChompAttack(boreTitan.CurrentAttackType)) {
                            Vector2 faceDirection = boreTitan.Root.FaceDirection;

                            // Directions perpendicular to the facing direction
                            Vector2 fixedUp = new Vector2(-faceDirection.y, faceDirection.x);
                            Vector2 fixedDown = new Vector2(faceDirection.y, -faceDirection.x);

                            Vector2 castStartPoint = (Vector2)boreTitan.CenterOfMassNode.TopDownPosition.WorldSpaceVector;

                            // Cast three rays, from the center and to either side of it
                            Vector2[] castStartPoints = { castStartPoint, castStartPoint + fixedUp * 16f, castStartPoint + fixedDown * 16f };
                            int layerMask = 69888;
                            foreach (Vector2 castStartPointVec in castStartPoints) {
                                // Each ray reaches up to 100 units ahead; each ray that hits
                                // spawns its own FX, so up to three may appear.
                                RaycastHit2D hitResult = RBPhysics2D.RayCast(castStartPointVec, faceDirection, 100f, layerMask);
                                if (hitResult.collider != null) {
                                    WorldObject.Spawn2D<FX>(boreTitan.stampedeHitWallFXPrefab, new TopDown2DVector(hitResult.point), -90f);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected class Hit : Fighter.FighterStateMachine.Hit {
        }

        protected class Destroying : Character.CharacterStateMachine.Destroying {
            private static void Enter(Instance instance) {
                BoreTitan boss = (BoreTitan)instance.User;
                // The chain is a separate spawned object, so it has to be destroyed here or it
                // stays behind in the room after the boss is gone.
                UnityEngine.Object.Destroy(boss.boreTitanChain.gameObject);
                boss.boreTitanChain = null;
            }
        }
    }

    private enum AnimID {
        CineIdleLoop = 0,
    }

    private enum AttackAnimID {
        ChargeWarmUp = 0,
        ChargeLoop = 1,
        ChargeEnd = 2,
        VacuumWarmUp = 3,
        VacuumLoop = 4,
        VacuumEnd = 5,
        BodySlam = 6,
    }
}
