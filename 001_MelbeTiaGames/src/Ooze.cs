using MelbeTiaGames.StateMachine;
using UnityEngine;

public class Ooze : Fighter
{
    public static class Messages
    {
        public struct SetHoppingStatus
        {
            public bool IsHopping;
        }
    }

    protected class OozeStateMachine : FighterStateMachine
    {
        protected class Moving : FighterStateMachine.Moving
        {
            private static void Handle(StateMachine.Instance instance, Ooze.Messages.SetHoppingStatus msg)
            {
                Ooze owner = instance.User as Ooze;
                // The hop flag is only written while the Ooze is in Moving, so a SetHoppingStatus
                // message sent in any other state is ignored.
                owner.isHopping = msg.IsHopping;
            }

            private static void Handle(StateMachine.Instance instance, Character.Messages.CheckChangeStates msg)
            {
                Ooze owner = instance.User as Ooze;

                // Returning without calling StateNextHandler suppresses the base state-change
                // check, so the Ooze cannot leave Moving mid-hop.
                if (owner.isHopping == true)
                {
                    // Oozes who are hopping don't use CalmMoving; abort the handler so we don't change
                    // states while mid air.
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }

            private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
            {
                Ooze owner = instance.User as Ooze;

                // Update is blocked the same way, because the base Moving update can also trigger
                // a state change mid-hop.
                if (owner.isHopping == true)
                {
                    // Oozes who are hopping don't use CalmMoving; abort the handler so we don't change
                    // states while mid air.
                    return;
                }

                StateMachine.StateNextHandler(instance, ref msg);
            }
        }

        protected class Dying : FighterStateMachine.Dying
        {
            private static void Enter(StateMachine.Instance instance)
            {
                Ooze owner = instance.User as Ooze;

                // We might die while hopping or something, so just totally remove the damager; we're going away soon anyway.
                TouchDamageCollider collider = owner.GetComponentInChildren<TouchDamageCollider>();
                // The touch damage collider is disabled on entering Dying, so a corpse that is
                // still mid-hop cannot hurt the player.
                collider.enabled = false;
            }
        }
    }

    private bool isHopping;
}
