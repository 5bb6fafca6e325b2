/*
 * Provides a door the user enters while shrunk. Only a Hero whose CanShrink is true is eligible.
 * The InUse state sets the hero's Shrink wish on enter and clears it on exit. Shrink FX spawn at
 * the user when approaching to go in, and again on exit when walking out. Exiting also opens the
 * door immediately.
 */
using MelbeTiaGames.Tools;
using MelbeTiaGames.StateMachine;
using UnityEngine;
using UnityEngine.Serialization;

public class MiniDoorInteractable : DoorInteractable
{
    [Header("Mini Door Interactable")]

    [NotNull]
    [SerializeField]
    [Tooltip("FX to play when entering and exiting the pipe.")]
    private FX shrinkFX;

    [FormerlySerializedAs("leadsToTinyCave")]
    // This was set to true in Hub 2a, and we aren't sure if the suffer/shrink mechanic
    // is staying around, so we can't delete it yet. When this sticks around and
    // we don't cross length back into the overworld, we can remove the deprecated
    // bool and extraneous code.
    [Tooltip("Obsolete: We don't need to use this now that Miniaturizer is passive.")]
    [SerializeField]   
    private bool _o_leadsToTinyCave;

    protected override void LateInitialize()
    {
        base.LateInitialize();

        // Dust is spawned on approach only when going in. Walking out gets its dust in
        // OnExitUseInteractable instead.
        this.ApproachBegun.AddListener(
            () =>
            {
                if (!this.IsUserWalkingOutOfDoor)
                {
                    this.SpawnDustOnUser();
                }
            });
    }

    public override bool IsUserEligible(InteractableUser user)
    {
        if (!base.IsUserEligible(user))
        {
            return false;
        }

        // Shrink can be disabled contextually.
        Hero hero = user.GetComponent<Hero>();
        if (hero == null)
        {
            return false;
        }

        if (!hero.CanShrink)
        {
            return false;
        }

        return true;
    }

    protected override bool IsReadyForUseAfterApproaching()
    {
        // Use waits until the door has finished any open or close animation.
        return !this.Door.IsOpening && !this.Door.IsClosing;
    }

    protected override void OnExitUseInteractable()
    {
        if (this.IsUserWalkingOutOfDoor)
        {
            this.SpawnDustOnUser();
        }

        base.OnExitUseInteractable();
        // The door is opened only after the base exit has run.
        this.Door.SendMsg(new Door.Messages.OpenImmediately());
    }

    private void SpawnDustOnUser()
    {
        // The FX spawns at the top-down position of the user's root WorldObject, not at the
        // component's own transform.
        WorldObject user = this.CurrentUser.gameObject.GetRootWorldObject();
        WorldObject.Spawn2D<FX>(this.shrinkFX, user.Root.TopDownPosition, -90f);
    }

    protected class MiniDoorInteractableStateMachine : DoorInteractable.DoorInteractableStateMachine
    {
        protected new class InUse : DoorInteractable.DoorInteractableStateMachine.InUse
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // The cast to Hero yields null for other fighters, so non-hero users leave Shrink
                // untouched.
                Hero hero = ((MiniDoorInteractable)instance.User).CurrentUser.Fighter as Hero;
                if (hero != null)
                {
                    hero.WantsToHero.Shrink = true;   
                }
            }

            private static void Exit(StateMachine.Instance instance)
            {
                Hero hero = ((MiniDoorInteractable)instance.User).CurrentUser.Fighter as Hero;
                if (hero != null)
                {
                    hero.WantsToHero.Shrink = false;
                }
            }
        }
    }
}
