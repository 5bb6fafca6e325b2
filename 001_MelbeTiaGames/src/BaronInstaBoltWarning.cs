using UnityEngine;

/// @brief An FX that follows a target for a limited time, warning of an incoming bolt.
public class BaronInstaBoltWarning : FX
{
    /// <summary>
    /// Cleared when the track timer completes, after which the warning stays where it last snapped.
    /// </summary>
    private WorldObject currentTarget;

    /// @brief Follow the given target until the duration has passed.
    /// @param target The WorldObject to follow.
    /// @param duration Time, in seconds, to keep following the target.
    public void TrackTarget(WorldObject target, float duration)
    {
        currentTarget = target;
        // Calling again restarts the timer under the same ID; the target is dropped only when a
        // timer with this ID completes.
        Timers.StartTimer(TimerIDs.TrackDurationComplete, duration);
    }

    /// @copydoc FX::LateInitialize
    protected override void LateInitialize()
    {
        base.LateInitialize();
    }

    /// <summary>
    /// Runs every physics step, so the marker keeps pace with a target moved by physics.
    /// </summary>
    private void FixedUpdate()
    {
        MoveToTarget();
    }

    private void MoveToTarget()
    {
        if (currentTarget != null)
        {
            SnapTo2D(currentTarget.Root.TopDownPosition);
        }
    }

    protected class BaronInstaBoltWarningStateMachine : FX.FXStateMachine
    {
        /// <summary>
        /// Only the track timer is consumed here; any other timer completion is passed on to the
        /// next handler.
        /// </summary>
        private static void Handle(MelbeTiaGames.StateMachine.StateMachine.Instance instance, CommonMessages.TimerCompleted msg)
        {
            if (msg.TimerId == TimerIDs.TrackDurationComplete)
            {
                ((BaronInstaBoltWarning)instance.User).currentTarget = null;
                return;
            }

            MelbeTiaGames.StateMachine.StateMachine.StateNextHandler<CommonMessages.TimerCompleted>(instance, ref msg);
        }

        protected class Active : FX.FXStateMachine.Active
        {
        }
    }

    private static class TimerIDs
    {
        public const string TrackDurationComplete = "TrackDurationComplete";
    }
}
