/*
 * Drives an indicator's idle animation from the linked wishing well's part count. It registers for
 * the well's notifications in LateInitialize. The state machine moves from Initialize to Idle once
 * initialization completes, and Idle replays the matching animation on entry and on each
 * PartCountAltered notification.
 */
using MelbeTiaGames.StateMachine;
using UnityEngine;
using MelbeTiaGames.Tools;

public class PartCountIndicator : WorldObject
{
    [SerializeField]
    [NotNull]
    [Tooltip("Odds Sign must be tied to a wishing well")]
    private WishingWellInteractable wishingWell;

    protected override void LateInitialize()
    {
        base.LateInitialize();
        this.wishingWell.NotificationListeners.AddListener(this);
    }

    protected class PartCountIndicatorStateMachine : StateMachine
    {
        [State.InitialStateAttribute]
        protected class Initialize : State
        {
            private static void Handle(Instance instance, CommonMessages.InitializationCompleted msg)
            {
                // The message is passed on before the state changes, so later handlers still
                // receive InitializationCompleted.
                StateNextHandler(instance, ref msg);
                ChangeState<PartCountIndicatorStateMachine.Idle>(instance);
            }
        }

        protected class Idle : State
        {
            private static void Enter(Instance instance)
            {
                SetIdleAnimationDependingOnOdds(instance);
            }

            private static void SetIdleAnimationDependingOnOdds(Instance instance)
            {
                PartCountIndicator partCountIndicator = (PartCountIndicator)instance.User;
                // The count is cast straight to AnimID, so a count of n picks the member with
                // value n. For example, 0 gives Idle and 3 gives Idle3.
                partCountIndicator.PlayAnim((AnimID)partCountIndicator.wishingWell.PartCountInWell);
            }

            private static void Handle(Instance instance, WishingWellInteractable.Notify.PartCountAltered notify)
            {
                SetIdleAnimationDependingOnOdds(instance);
            }
        }
    }

    protected enum AnimID
    {
        Idle,
        Idle1,
        Idle2,
        Idle3,
        Idle4,
        Idle5,
        Idle6,
        IdleMax
    }
}
