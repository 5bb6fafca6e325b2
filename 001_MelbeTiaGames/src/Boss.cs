using System.Collections.Generic;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;
using MelbeTiaGames.Tools;

/// <summary>
/// Base class for bosses, which have their own intro, enrage and death handling
/// </summary>
public abstract partial class Boss : Fighter {
    [Header("Boss")]
    [SerializeField]
    [NotNull(IgnorePrefab = true)]
    [FormerlySerializedAs("cachedBossEncounter")]
    private BossEncounter bossEncounter;

    private List<SpriteRenderer> renderersToGlow;
    private bool wasInitCompleteMsgReceived;

    /// <summary>
    /// Gets a value indicating whether this <see cref="T:Boss"/> is enraged.
    /// </summary>
    /// <value><c>true</c> if is enraged; otherwise, <c>false</c>.</value>
    public bool IsEnraged {
        get;
        private set;
    }

    /// <summary>
    /// Gets the DEBUG flag for whether or not phase 2 is allowed to occur
    /// </summary>
    public bool DEBUGIsPhase2Allowed {
        get {
            // DEBUG: Turn off phase 2 during development
            return false;
        }
    }

    /// <summary>
    /// Gets the current health percentage.
    /// </summary>
    public float CurrentHealthPercentage {
        get {
            HealthUser healthUser = this.GetComponent<HealthUser>();
            if (healthUser != null) {
                return healthUser.Health.CurrentHealthPercentage;
            }

            // A boss without a HealthUser counts as being at full health.
            return 1f;
        }
    }

    /// <summary>
    /// Gets the renderers to glow.
    /// </summary>
    /// <value>The renderers to glow.</value>
    public List<SpriteRenderer> RenderersToGlow {
        get {
            if (this.renderersToGlow == null) {
                this.renderersToGlow = new List<SpriteRenderer>();
            }

            return this.renderersToGlow;
        }

        protected set {
            this.renderersToGlow = value;
        }
    }

    /// <summary>
    /// Gets the BossEncounter as a BossEncounter type, so we expose a typed property for easy access
    /// </summary>
    protected BossEncounter BossEncounter {
        get {
            return this.bossEncounter;
        }
    }

 
    protected override bool CanPlayHitReaction(DamageInfo.HitReaction hitReaction) {
        // Bosses never play hit reactions
        return false;
    }

    /// <summary>
    /// Sets the status of whether the boss is enraged or not
    /// </summary>
    /// <param name="isEnraged">If set to <c>true</c> is enraged.</param>
    private void SetEnragedStatus(bool isEnraged) {
        this.IsEnraged = isEnraged;

        // An enraged boss is tinted a pale red and a calm boss goes back to white, overwriting any
        // other sprite color.
        Color enragedColor = this.IsEnraged ? new Color(1f, 0.67f, 0.67f, 1f) : Color.white;

        // Find all of our sprites and turn them red if we're enraged
        List<SpriteRenderer> spriteRenderers = this.GetComponentsInChildrenPooled<SpriteRenderer>(true);
        foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
            spriteRenderer.color = enragedColor;
        }
        // The list comes from a pool and must be freed on every path.
        spriteRenderers.Free();
    }

    protected class BossStateMachine : Fighter.FighterStateMachine {
        private static void Handle(Instance instance, Boss.Messages.Enrage msg) {
            // Enrage preempts whatever state is current, since this is handled on the root state
            // machine.
            StateMachine.ChangeState<Enraging>(instance);
        }

        /// <summary>
        /// Override of the initialize state to handle its messages separately from the character's regular handling, since bosses have special
        /// intro logic, and can have multiple children.
        /// </summary>
        protected class Initialize : Character.CharacterStateMachine.Initialize {
            private static void Enter(Instance instance) {
                Boss boss = (Boss)instance.User;

                // Reset the flag for whether we've received our regular init complete message
                boss.wasInitCompleteMsgReceived = false;
            }

            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg) {
                // We're going to manually go to the intro state when init completes, so we set this flag, and keep track of it in the Update message
                // to ensure we're not ready to go until child objects are done also
                Boss boss = (Boss)instance.User;
                boss.wasInitCompleteMsgReceived = true;
            }

            private static void Handle(Instance instance, CommonMessages.Update msg) {
                Boss boss = (Boss)instance.User;

                // If we've received our init complete, we check our children to make sure they're
                // all started, otherwise they may not be ready for the next state.
                if (boss.wasInitCompleteMsgReceived) {
                    List<WorldObject> children = boss.GetComponentsInChildrenPooled<WorldObject>(false);
                    foreach (WorldObject child in children) {
                        // If any child has not started yet, the check waits until a later Update
                        // and tries again.
                        if (!child.HasStarted) {
                            // Frees the pooled list before returning early, or the list would
                            // leak.
                            children.Free();
                            return;
                        }
                    }
                    children.Free();
                    
                    // Pass the init complete message on now that we've actually finished up, all the way through our children,
                    // then go to the intro
                    CommonMessages.InitializationCompleted initCompletedMsg = default(CommonMessages.InitializationCompleted);
                    // The InitializationCompleted message held back earlier is forwarded only now,
                    // after all children have started.
                    StateNextHandler(instance, ref initCompletedMsg);
                    StateMachine.ChangeState<BossIntro>(instance);
                }
            }
        }

        /// <summary>
        /// Boss intro state, where we perform the boss' cinematic intro
        /// </summary>
        protected class BossIntro : StateMachine.State {
        }

        /// <summary>
        /// Enemy is enraging state - a state where the health logic has determined that the enemy's been hurt enough,
        /// and is responding by showing it's enraged.
        /// </summary>
        protected class Enraging : StateMachine.State {
            private static void Enter(Instance instance) {
                Boss boss = (Boss)instance.User;
                if (boss.HasAnim(Character.AnimID.Idle)) {
                    boss.PlayAnim(Character.AnimID.Idle);
                }

                // The boss stays in Enraging for 2 seconds, then AutoChangeState picks the next
                // state.
                boss.Timers.StartTimer(TimerIDs.EnragingDuration, 2.0f);
                boss.SetEnragedStatus(true);
                boss.Brain.SendMsg(new Character.Notify.EnteredInvoluntaryState());

                // Mark the boss as being in an involuntary state while enraging
                boss.IsInInvoluntaryState = true;
            }

            private static void Exit(Instance instance) {
                Boss boss = (Boss)instance.User;
                boss.IsInInvoluntaryState = false;

                // Notify our brain that that happened, so it's done with special enrage pauses
                boss.Brain.SendMsg(new Boss.Notify.EnrageMomentComplete());
            }

            private static void Handle(Instance instance, CommonMessages.TimerCompleted msg) {
                if (msg.TimerId == TimerIDs.EnragingDuration) {
                    StateMachine.ChangeState<AutoChangeState>(instance);
                } else {
                    StateNextHandler(instance, ref msg);
                }
            }
        }

        protected class Dying : Fighter.FighterStateMachine.Dying {

            /// <summary>
            /// Kill all projectiles in the scene, then go on as normal.
            /// </summary>
            private static void Enter(Instance instance) {
                // Every projectile in the scene is killed, not only the ones this boss owns.
                List<Projectile> childProjectiles = ((Boss)instance.User).gameObject.scene.FindComponentsOfTypePooled<Projectile>();
                foreach (Projectile projectile in childProjectiles) {
                    projectile.SendMsg(new FX.Messages.Die());
                }
                childProjectiles.Free<Projectile>();
            }

            /// <summary>
            /// Override animation completion to prevent the object from being destroyed
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg) {
            }
        }

    }

    protected static class TimerIDs {
        /// <summary>
        /// Timer for how long the enraging state lasts
        /// </summary>
        public const string EnragingDuration = "EnragingDuration";
    }
}
