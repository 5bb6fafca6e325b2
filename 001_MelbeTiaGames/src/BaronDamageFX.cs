/*
 * Switches an FX's touch damage on and off on a schedule. When the FX finishes initializing,
 * damage starts disabled and two timers start together. The nested Active state receives their
 * completion messages, casts the state machine's user back to this FX, and enables or disables the
 * child TouchDamageCollider.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Baron damage FX, incorporates delayed damage with ground impact artwork.
/// </summary>
public class BaronDamageFX : FX
{
    [Header("Baron Damage FX")]
    [SerializeField]
    [Tooltip("Number of seconds before the FX deals damage.")]
    private float damageDelay;

    [SerializeField]
    [Tooltip("Number of seconds that the FX sustains its damage.")]
    private float damageDuration;

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.SetDamageEnabled(false);
        // Both timers start at the same moment, so damageDuration is counted from here and not
        // from when damage turns on. For example, a delay of 0.5 and a duration of 2 give damage
        // from 0.5 s to 2 s.
        this.Timers.StartTimer(TimerIDs.DamageDelayCompleted, this.damageDelay);
        this.Timers.StartTimer(TimerIDs.DamageDurationCompleted, this.damageDuration);
    }

    private void SetDamageEnabled(bool enabled)
    {
        this.GetExpectedComponentInChildren<TouchDamageCollider>(true).enabled = enabled;
    }

    private static class TimerIDs
    {
        public const string DamageDelayCompleted = "DamageDelayCompleted";
        public const string DamageDurationCompleted = "DamageDurationCompleted";
    }

    protected class BaronDamageFXStateMachine : FXStateMachine
    {
        protected class Active : FXStateMachine.Active
        {
            private static void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
            {
                if (msg.TimerId == TimerIDs.DamageDelayCompleted)
                {
                    ((BaronDamageFX)instance.User).SetDamageEnabled(true);
                }
                else if (msg.TimerId == TimerIDs.DamageDurationCompleted)
                {
                    ((BaronDamageFX)instance.User).SetDamageEnabled(false);
                }
                else
                {
                    // Any other timer id is passed on to StateNextHandler instead of being
                    // consumed here.
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }
        }
    }
}
