using MelbeTiaGames.StateMachine;

/// <summary>
/// Anchor that tethers the boss; damage to it is passed on to the boss
/// </summary>
public class BoreTitanAnchor : Doodad {
    /// <summary>
    /// Kept even outside Idle so that entering IdleWithNoSpice later can pick the correct
    /// animation.
    /// </summary>
    private bool isSlowIdling; // Boolean used to control whether the anchor should be playing its cinematic idling or not

    /// <summary>
    /// Gets the Boss
    /// </summary>
    public BoreTitan BoreTitan {
        get;
        set;
    }

    protected override void Initialize() {
        base.Initialize();
    }

    protected override void LateInitialize() {
        base.LateInitialize();
    }
    
    protected class BoreTitanAnchorStateMachine : Doodad.DoodadStateMachine {
        private static void Handle(Instance instance, Messages.SetSlowIdle msg) {
            BoreTitanAnchor anchor = (BoreTitanAnchor)instance.User;
            anchor.isSlowIdling = msg.IsSlowIdling;
        }

        protected class Active : Doodad.DoodadStateMachine.Active {
            private static void Handle(Instance instance, Health.Notify.ReceivingDamage msg) {
                BoreTitanAnchor anchor = (BoreTitanAnchor)instance.User;

                // Redirect the damage to the main body to be handled, and then handle as normal
                HealthUser mainBodyHealth = anchor.BoreTitan.GetComponent<HealthUser>();
                // The boss receives the full incoming damage, and the anchor then takes it as well
                // through normal handling.
                mainBodyHealth.Health.TakeDamage(msg.IncomingDamage);

                StateNextHandler(instance, ref msg);
            }

            protected class Idle : Doodad.DoodadStateMachine.Active.Idle {
                protected class IdleWithNoSpice : Doodad.DoodadStateMachine.Active.Idle.IdleWithNoSpice {
                    private static void Enter(Instance instance) {
                        BoreTitanAnchor anchor = (BoreTitanAnchor)instance.User;
                        if (anchor.isSlowIdling) {
                            anchor.PlayAnim(AnimID.CineIdleLoop);
                        }
                    }

                    private static void Handle(Instance instance, Messages.SetSlowIdle msg) {
                        BoreTitanAnchor anchor = (BoreTitanAnchor)instance.User;

                        // Turn slow idling on or off, depending on the message
                        if (anchor.isSlowIdling != msg.IsSlowIdling) {
                            if (msg.IsSlowIdling) {
                                anchor.PlayAnim(AnimID.CineIdleLoop);
                            } else {
                                anchor.PlayAnim(FX.AnimID.IdleLoop);
                            }
                        }

                        StateNextHandler(instance, ref msg);
                    }
                }
            }
        }

        protected new class Dying : Doodad.DoodadStateMachine.Dying {
            private static void Enter(Instance instance) {
                BoreTitanAnchor anchor = (BoreTitanAnchor)instance.User;
                // The boss receives Die directly, without waiting for its own state changes to
                // notice the anchor died.
                if (anchor.IsDead) {
                    // We have to manually kill the boss since it may already be doing something and changing state, so it won't get the message if we wait
                    anchor.BoreTitan.SendMsg(new Character.Messages.Die());
                }
            }

            /// <summary>
            /// Override animation completion to prevent the object from being destroyed
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg) {
            }
        }
    }

    private enum AnimID {
        CineIdleLoop = 0,
    }

    public static class Messages {
        public struct SetSlowIdle {
            public bool IsSlowIdling;
        }
    }
}
