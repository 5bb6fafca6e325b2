using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// IN BRIEF: This projectile is a window that warns and lingers before striking the player that is standing in it at that time
/// In detail: is a pre-defined armed window that stays 'armed' without doing anything for a defined time then warns the player for 
/// a few seconds before triggering its attack on whatever target is within it.
/// </summary>
public class StandingRangedDesertProjectile : Projectile
{
    protected static class TimerIDs
    {
        public const string PreWarnIdleDurationComplete = "PreWarnIdleDurationComplete";
    }

    private enum AnimID
    {
        IdleWarn = 0,
    }

    [Header("Standing Ranged Desert Projectile")]
    [SerializeField]
    [Tooltip("")]
    private float warnDuration;

    protected class StandingRangedDesertProjectileStateMachine : ProjectileStateMachine
    {
        protected class Active : ProjectileStateMachine.Active
        {
            protected class Idle : ProjectileStateMachine.Active.Idle
            {
                private static new void Enter(StateMachine.Instance instance)
                {
                    StandingRangedDesertProjectile p = ((StandingRangedDesertProjectile)instance.User);

                    // Idles silently, then starts the warning animation warnDuration before the
                    // lifetime ends. For example, a lifetime of 5 and a warnDuration of 2 start
                    // the warning at 3s. A warnDuration larger than the lifetime gives a negative
                    // delay.
                    float preWarnDuration = p.LifetimeOverride - p.warnDuration;
                    p.Timers.StartTimer(StandingRangedDesertProjectile.TimerIDs.PreWarnIdleDurationComplete, preWarnDuration);
                }

                private static new void Handle(StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
                {
                    // Only the pre-warn timer is handled here; the lifetime timer passes down to
                    // the base handlers.
                    if (msg.TimerId == StandingRangedDesertProjectile.TimerIDs.PreWarnIdleDurationComplete)
                    {
                        ((StandingRangedDesertProjectile)instance.User).PlayAnim(StandingRangedDesertProjectile.AnimID.IdleWarn);
                    }
                    else
                    {
                        StateMachine.StateNextHandler(instance, ref msg);
                    }
                }
            }
        }
    }
}
