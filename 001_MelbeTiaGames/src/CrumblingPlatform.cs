/*
 * Runs a platform through a crack-and-break cycle driven by StartCrumbling messages. These come
 * from TryStartCrumbling or, in Touch mode, from a controller riding the platform. Idle turns that
 * message into the Cracked state. In TimeBased mode, Cracked either dies at once for a zero
 * duration or starts a timer whose completion sends Die, and it plays the cracked loop animation.
 * On entering Dead, the platform invokes onEnterDead and then either waits timeBeforeRespawning
 * before returning to Active or asks to be destroyed immediately. isRespawning is set just before
 * that return and cleared when Spawning exits, so only respawns play their spawn sequence instead
 * of fast-forwarding it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BitStrap;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Crumbling platform.
/// A platform piece that can be cracked, using various stimuli.
/// Breaks after a set amount.
/// </summary>
[RequireComponent(typeof(PlatformController2D))]
public class CrumblingPlatform : Doodad
{
    protected class CrumblingPlatformStateMachine : DoodadStateMachine
    {
        protected class Active : DoodadStateMachine.Active
        {
            protected class Spawning : FXStateMachine.Active.Spawning
            {
                /// <summary>
                /// Spawning's exit marks the respawn finished. Clearing the flag makes later spawns
                /// fast-forward again, and collision is turned back on, which Doodad's Dying may
                /// have disabled.
                /// </summary>
                private static new void Exit(StateMachine.Instance instance)
                {
                    var platform = instance.User as CrumblingPlatform;
                    platform.isRespawning = false;
                    platform.SetCollisionEnabled(true);
                }
            }

            protected class Idle : DoodadStateMachine.Active.Idle
            {
                private static void Handle(StateMachine.Instance instance, Messages.StartCrumbling msg)
                {
                    instance.ChangeState<Cracked>();
                }
            }

            protected class Cracked : State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    var platform = instance.User as CrumblingPlatform;

                    if (platform.crumbleMode == CrumbleMode.TimeBased)
                    {
                        var crackedLoopDuration = platform.crackedDuration;

                        // Approximately also catches durations within float error of zero, so the
                        // platform dies as soon as it cracks, without a timer.
                        if (Mathf.Approximately(crackedLoopDuration, 0))
                        {
                            platform.SendMsg<FX.Messages.Die>();
                            return;
                        }

                        // A negative duration starts no timer, so the platform stays in Cracked
                        // unless another message ends it.
                        if (crackedLoopDuration > 0)
                        {
                            platform.Timers.StartTimer(TimerIDs.CrackedLoopDuration, platform.crackedDuration);
                        }
                    }

                    // AdditiveStimulus mode skips the timer logic above and only plays the cracked
                    // loop.
                    platform.PlayAnim(AnimID.CrackedLoop);
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Other timers go on to the next handler so inherited timer handling keeps
                    // working.
                    if (msg.TimerId == TimerIDs.CrackedLoopDuration)
                    {
                        var platform = instance.User as CrumblingPlatform;
                        platform.SendMsg<FX.Messages.Die>();
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }
        }
        
        protected class Dead : DoodadStateMachine.Dead
        {
            private static new void Enter(StateMachine.Instance instance)
            {
                var platform = instance.User as CrumblingPlatform;
                platform.OnEnterDead();

                // Respawning platforms stay dead for timeBeforeRespawning seconds before the timer
                // below brings them back; others are destroyed right away.
                if (platform.isPlatformRespawned)
                {
                    platform.HasAnim(FX.AnimID.DeadLoop);

                    platform.Timers.StartTimer(TimerIDs.RespawnDelayDuration, platform.timeBeforeRespawning);
                }
                else
                {
                    platform.SendMsg<FX.Messages.Die>(new FX.Messages.Die()
                    {
                        DestroyImmediately = true,
                    });
                }
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.RespawnDelayDuration)
                {
                    var platform = instance.User as CrumblingPlatform;
                    // Set before the state change so the spawn on re-entering Active is not
                    // fast-forwarded.
                    platform.isRespawning = true;
                    instance.ChangeState<Active>();
                }
                else
                {
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }
        }
    }

    /// <summary>
    /// Animation names
    /// </summary>
    protected enum AnimID
    {
        CrackedLoop = 0
    }

    private enum CrumbleMode
    {
        TimeBased,
        AdditiveStimulus
    }

    [Flags]
    private enum CrumbleStimulusType
    {
        /// <summary>
        /// Touch is 0, so an unset crumbleStimulus counts as Touch.
        /// </summary>
        Touch = 0,
        External = 1 << 1,
        Damage = 1 << 2
    }

    /// <summary>
    /// Timer IDs
    /// </summary>
    protected static class TimerIDs
    {
        public const string CrackedLoopDuration = "CrackedLoopDuration";
        public const string RespawnDelayDuration = "RespawnDelayDuration";
    }

    [Header("Crumbling Platform")] [SerializeField, Tooltip("")]
    private CrumbleStimulusType crumbleStimulus;

    [SerializeField, Tooltip("")] private CrumbleMode crumbleMode;

    [SerializeField]
    [BackingFieldTooltip]
    private float crackedDuration;

    [SerializeField, Tooltip("")] private bool isPlatformRespawned;

    [SerializeField, ConditionalShow("isPlatformRespawned", true, true), Tooltip("")]
    private float timeBeforeRespawning;

    [SerializeField] private UnityEvent onEnterDead;

    private bool isRespawning;

    public float CrackedDuration
    {
        get { return crackedDuration; }
        set { crackedDuration = value; }
    }

    protected override bool ShouldFastForwardSpawn => !isRespawning;

    public void TryStartCrumbling()
    {
        SendMsg<Messages.StartCrumbling>();
    }

    [SuppressMessage("ReSharper", "UnusedMember.Local")]
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (crumbleStimulus == CrumbleStimulusType.Touch)
        {
            var controller = collision.GetMasterGameObject().GetComponent<BaseController2D>();
            // Only a controller whose InheritedMovementObject is this platform's game object
            // counts. The message repeats every physics step while contact lasts, and only Idle
            // acts on it here.
            if (controller != null && controller.InheritedMovementObject == gameObject)
            {
                SendMsg<Messages.StartCrumbling>();
            }
        }
    }

    private void OnEnterDead()
    {
        if (onEnterDead != null)
        {
            onEnterDead.Invoke();
        }
    }
}
