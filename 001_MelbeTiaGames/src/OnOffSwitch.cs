/*
 * Runs a two-position switch as a message-driven state machine: Initialize waits for
 * InitializationCompleted and enters On or Off from StartsOn, and TurnOn, TurnOff and Toggle
 * messages move it through TurningOn and TurningOff, which play their animation and finish on
 * AnimationCompleted, or pass straight through when no animation exists. The virtual OnEnter hooks
 * keep IsOn in step and raise the UnityEvents, and subclasses extend them for their own effects.
 * While On, an optional timeout turns the switch off by itself, with a tick sound on a half-second
 * rhythm until then.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Events;

public partial class OnOffSwitch : WorldObject
{   
    protected class OnOffSwitchStateMachine : StateMachine
    {
        [InitialState]
        protected class Initialize : State
        {
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                StateNextHandler(instance, ref msg);
                if (((OnOffSwitch)instance.User).StartsOn)
                {
                    ChangeState<On>(instance);
                }
                else
                {
                    ChangeState<Off>(instance);
                }
            }  
        }
        
        protected class TurningOn : State
        {
            private static void Enter(Instance instance)
            {
                OnOffSwitch user = ((OnOffSwitch)instance.User);
                // The hook runs before the animation check, so it fires even when the state is
                // left at once for On.
                user.OnEnterTurningOn();

                if (user.HasAnim(AnimID.TurningOn))
                {
                    user.PlayAnim(AnimID.TurningOn);
                }
                else
                {
                    // Transition immediately to On if we don't have an animation
                    ChangeState<On>(instance);
                }
            }

            private static void Exit(Instance instance)
            { 
            }

            private static void Handle(Instance instance, Messages.TurnOff msg)
            {
                // Each turn handler forwards the message first and only then ignores it while this
                // component is disabled, so a disabled switch keeps its current state.
                StateNextHandler(instance, ref msg);
                OnOffSwitch user = (OnOffSwitch)instance.User;
                if (!user.enabled)
                {
                    return;
                }

                ChangeState<TurningOff>(instance);
            }

            /// <summary>
            /// Any completed animation ends the transition; the clip is not checked.
            /// </summary>
            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // We're done turning on.
                ChangeState<On>(instance);
            }
        }

        protected class On : State
        {
            private static void Enter(Instance instance)
            {
                OnOffSwitch self = (OnOffSwitch)instance.User;
                self.OnEnterOn();
                if (self.HasAnim(AnimID.OnLoop))
                {
                    self.PlayAnim(AnimID.OnLoop);
                }

                // The timer starts on every entry to On and is stopped in Exit, so re-entering On
                // restarts the full countdown.
                if (self.hasTimer)
                {
                    self.StartSwitchTimer();
                }

                // The returned sound instance is kept so Exit can stop it; Exit clears it so the
                // next entry starts a fresh one.
                if (self.onLoopSFX != null)
                {
                    self.activeOnLoopSFX = SoundManager.Instance.PlaySoundOn(self.onLoopSFX, self, NodeID.Root);
                }
            }

            private static void Exit(Instance instance)
            {
                OnOffSwitch self = (OnOffSwitch)instance.User;
                if (self.hasTimer)
                {
                    self.StopSwitchTimer();
                }

                if (self.activeOnLoopSFX != null)
                {
                    self.activeOnLoopSFX.Stop();
                    self.activeOnLoopSFX = null;
                }
            }

            /// <summary>
            /// A TurnOn while already On replays the turn-on transition rather than being ignored.
            /// </summary>
            private static void Handle(Instance instance, Messages.TurnOn msg)
            {
                ChangeState<TurningOn>(instance);
            }

            private static void Handle(Instance instance, CommonMessages.Update msg)
            {
                OnOffSwitch self = (OnOffSwitch)instance.User;
                // Ticks play only while the timeout is running, so switches without a timer never
                // tick.
                if (self.Timers.IsTimerActive(TimerIDs.TimeOutInSeconds))
                {
                    self.TickTimerSound();
                }
            }

            private static void Handle(Instance instance, CommonMessages.TimerCompleted msg)
            {
                // The timeout is turned into a TurnOff message rather than a direct state change,
                // so it goes through the same TurnOff handling, enabled check included; other
                // timer IDs go on to the next handler.
                if (msg.TimerId == TimerIDs.TimeOutInSeconds)
                {
                    ((OnOffSwitch)instance.User).SendMsg(new Messages.TurnOff());
                    return;
                }

                StateNextHandler(instance, ref msg);
            }

            private static void Handle(Instance instance, Messages.TurnOff msg)
            {
                StateNextHandler(instance, ref msg);
                OnOffSwitch user = (OnOffSwitch)instance.User;
                if (!user.enabled)
                {
                    return;
                }

                ChangeState<TurningOff>(instance);
            }

            private static void Handle(Instance instance, Messages.Toggle msg)
            {
                StateNextHandler(instance, ref msg);
                OnOffSwitch user = (OnOffSwitch)instance.User;
                if (!user.enabled)
                {
                    return;
                }

                // Toggle from On always heads to TurningOff; TurningOn and TurningOff have no
                // Toggle handler here.
                ChangeState<TurningOff>(instance);
            }
        }

        protected class TurningOff : State
        {
            /// <summary>
            /// Unlike TurningOn, entering this state calls no subclass hook.
            /// </summary>
            private static void Enter(Instance instance)
            {
                OnOffSwitch user = ((OnOffSwitch)instance.User);
                if (user.HasAnim(AnimID.TurningOff))
                {
                    user.PlayAnim(AnimID.TurningOff);
                }
                else
                {
                    // Transition immediately to Off if we don't have an animation
                    ChangeState<Off>(instance);
                }
            }

            private static void Exit(Instance instance)
            {
            }

            /// <summary>
            /// A TurnOn during turning off reverses straight into TurningOn without waiting for the
            /// animation to end.
            /// </summary>
            private static void Handle(Instance instance, Messages.TurnOn turnOnMsg)
            {
                StateNextHandler(instance, ref turnOnMsg);
                OnOffSwitch user = (OnOffSwitch)instance.User;
                if (!user.enabled)
                {
                    return;
                }

                ChangeState<TurningOn>(instance);
            }

            private static void Handle(Instance instance, CommonMessages.AnimationCompleted msg)
            {
                // We're done turning off.
                ChangeState<Off>(instance);
            }
        }

        protected class Off : State
        {
            private static void Enter(Instance instance)
            {
                OnOffSwitch user = ((OnOffSwitch)instance.User);
                if (user.HasAnim(AnimID.OffLoop))
                {
                    user.PlayAnim(AnimID.OffLoop);
                }

                // OnEnterOff runs after the loop animation starts, the reverse of the order used
                // in On.
                user.OnEnterOff();
            }

            private static void Handle(Instance instance, Messages.TurnOn turnOnMsg)
            {
                StateNextHandler(instance, ref turnOnMsg);
                OnOffSwitch user = (OnOffSwitch)instance.User;
                if (!user.enabled)
                {
                    return;
                }

                ChangeState<TurningOn>(instance);
            }

            private static void Handle(Instance instance, Messages.Toggle toggleMsg)
            {
                StateNextHandler(instance, ref toggleMsg);
                OnOffSwitch user = ((OnOffSwitch)instance.User);
                if (!user.enabled)
                {
                    return;
                }

                ChangeState<TurningOn>(instance);
            }
        }
    }

    protected static class TimerIDs
    {
        public const string TimeOutInSeconds = "TimeOutInSeconds";
    }

    protected enum AnimID
    {
        OffLoop,
        OnLoop,
        TurningOn,
        TurningOff
    }

    /// <summary>
    /// Target gap in seconds between tick sounds while the timeout runs.
    /// </summary>
    private const float TimeBetweenTicks = 0.5f;

    [Header("OnOff Switch")]
    [SerializeField]
    [Tooltip("Set to True if Switch should start On")]
    private bool startOn;

    [SerializeField]
    [Tooltip("SoundEffect to play while this switch is turned on. Will be stopped when switch is no longer on.")]
    private SoundEffect onLoopSFX;

    [SerializeField]
    [Tooltip("")]
    private bool hasTimer;

    /// <summary>
    /// Length of the timeout started on each entry to On; read only when hasTimer is set.
    /// </summary>
    [SerializeField]
    [ConditionalShow("hasTimer")]
    private float secondsBeforeTurnOff;

    [SerializeField]
    [ConditionalShow("hasTimer")]
    private SoundEffect tickSound;

    [SerializeField]
    [Tooltip("")]
    private UnityEvent turnOnEvent;
    
    [SerializeField]
    [Tooltip("")]
    private UnityEvent turnOffEvent;

    private SoundInstance activeOnLoopSFX;

    /// <summary>
    /// Time.time at which the next tick sound is due, advanced by TickTimerSound.
    /// </summary>
    private float timeOfNextTickSound;

    public UnityEvent TurnOnEvent => this.turnOnEvent;

    public UnityEvent TurnOffEvent => this.turnOffEvent;

    /// <summary>
    /// Set only by OnEnterOn and OnEnterOff, so it stays false through TurningOn and true through
    /// TurningOff.
    /// </summary>
    public bool IsOn { get; private set; }

    public bool StartsOn
    {
        get
        {
            return this.startOn;
        }

        set
        {
            this.startOn = value;
        }
    }
    
    /// <summary>
    /// These editor buttons send the same messages as gameplay, so they obey the enabled check and
    /// the current state.
    /// </summary>
    [BitStrap.Button]
    public void DebugTurnOn()
    {
        this.SendMsg(new Messages.TurnOn());
    }

    [BitStrap.Button]
    public void DebugTurnOff()
    {
        this.SendMsg(new Messages.TurnOff());
    }

    [BitStrap.Button]
    public void DebugToggle()
    {
        this.SendMsg(new Messages.Toggle());
    }

    protected virtual void OnEnterTurningOn()
    {
    }

    protected virtual void OnEnterOn()
    {
        this.IsOn = true;
        // The event fires only when HasStarted is true, so a start state entered before that
        // raises no event.
        if (this.HasStarted)
        {
            this.TurnOnEvent.Invoke();
        }
    }

    protected virtual void OnEnterOff()
    {
        this.IsOn = false;
        if (this.HasStarted)
        {
            this.TurnOffEvent.Invoke();
        }
    }

    protected void StartSwitchTimer()
    {
        if (!this.hasTimer)
        {
            return;
        }

        // Very first tick comes immediately.
        this.timeOfNextTickSound = Time.time;

        this.Timers.StartTimer(TimerIDs.TimeOutInSeconds, this.secondsBeforeTurnOff);
    }

    protected void TickTimerSound()
    {
        if (this.tickSound != null && Time.time >= this.timeOfNextTickSound)
        {
            SoundManager.Instance.PlaySoundAt(this.tickSound, this.Root.TopDownPosition);

            // The next tick is scheduled from the due time, not from now, so late frames do not
            // drift the rhythm: due 10.0, played at 10.1, offset 0.1, next due 10.5. If a frame is
            // more than 0.5 late, the next due time is already past and a tick plays again on the
            // following update.
            float offset = Time.time - this.timeOfNextTickSound;
            this.timeOfNextTickSound = Time.time + TimeBetweenTicks - offset;
        }
    }

    protected void StopSwitchTimer()
    {
        if (!this.hasTimer)
        {
            return;
        }

        // When the timeout has already completed, nothing is stopped.
        if (this.Timers.IsTimerActive(TimerIDs.TimeOutInSeconds))
        {
            this.Timers.StopTimer(TimerIDs.TimeOutInSeconds);
        }
    }
}
