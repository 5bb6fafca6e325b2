using System;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Mole hog dirt mound fx.
/// </summary>
public class MoleHogDirtMoundFX : FX
{
    private MoleHog owningMoleHog;
    /// <summary>
    /// Holds one pending anim; a newer request overwrites an older one before it is played.
    /// </summary>
    private Enum queuedAnimToPlay;

    /// <summary>
    /// Gets or sets the owning mole hog.
    /// </summary>
    /// <value>The owning mole hog.</value>
    public MoleHog OwningMoleHog
    {
        get
        {
            return this.owningMoleHog;
        }

        set
        {
            this.owningMoleHog = value;
        }
    }

    protected class MoleHogDirtMoundFXStateMachine : FX.FXStateMachine
    {
        protected class Active : FXStateMachine.Active
        {
            protected class Idle : FXStateMachine.Active.Idle
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    // Stay Burrowed
                    MoleHogDirtMoundFX fx = (MoleHogDirtMoundFX)instance.User;

                    // A pending anim takes priority over the burrow loop; Idle and OneOffAnim
                    // alternate until the queue is empty.
                    if (fx.queuedAnimToPlay != null)
                    {
                        instance.ChangeState<MoleHogDirtMoundFXStateMachine.Active.OneOffAnim>();
                    }
                    else if (fx.OwningMoleHog.IsBurrowed)
                    {
                        fx.PlayAnim(MoleHog.BurrowAnimID.BurrowMove);
                    }
                }
            }

            protected class OneOffAnim : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    MoleHogDirtMoundFX fx = (MoleHogDirtMoundFX)instance.User;
                    fx.PlayAnim(fx.queuedAnimToPlay);
                    // Cleared after playing so the return to Idle does not replay it.
                    fx.queuedAnimToPlay = null;
                }

                private static void Handle(StateMachine.Instance instance, MoleHogDirtMoundFX.Messages.PlayDirtMoundAnim msg)
                {
                    // Plays at once without queuing, so it is not replayed when it completes; a
                    // looping anim never completes, so a queued request would never play.
                    ((MoleHogDirtMoundFX)instance.User).PlayAnim(msg.AnimID);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.AnimationCompleted msg)
                {
                    // Going back to Idle resumes the burrow move loop while burrowed.
                    instance.ChangeState<MoleHogDirtMoundFXStateMachine.Active.Idle>();
                }
            }

            // If we receive a new request to play an anim, store and play it after we are doing whatever we're doing
            private static void Handle(StateMachine.Instance instance, MoleHogDirtMoundFX.Messages.PlayDirtMoundAnim msg)
            {
                // The outer handler stores AnimID before OneOffAnim's Enter reads it.
                instance.StateNextHandler(ref msg);
                instance.ChangeState<MoleHogDirtMoundFXStateMachine.Active.OneOffAnim>();
            }
        }

        // If we receive a new request to play an anim, store and play it after we are done dying. No reason for it, but why not?
        private static void Handle(StateMachine.Instance instance, MoleHogDirtMoundFX.Messages.PlayDirtMoundAnim msg)
        {
            ((MoleHogDirtMoundFX)instance.User).queuedAnimToPlay = msg.AnimID;
        }
    }

    public static new class Messages
    {
        public struct PlayDirtMoundAnim
        {
            public Enum AnimID;
        }
    }
}
