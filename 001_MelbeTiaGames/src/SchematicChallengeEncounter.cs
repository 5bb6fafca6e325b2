/*
 * Runs an obstacle-course challenge. Entering InProgress clears the damage flag, enables the
 * destination switch and registers the encounter for the player's health notifications; leaving
 * InProgress drops that registration. A DamageReceived message, handled in the nested state
 * machine, sets the flag and disables the switch, so the next checks report failure instead of
 * success. On failure the screen fades, the player is sent through failureDoor, and the quest
 * giver's next line becomes failTalkNode. The nested InProgress state passes straight through
 * three logging states to HackPlaying.
 */
using UnityEngine;
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;

/// <summary>
/// Schematic challenge represents the obstacle course that the players must traverse to get to the end
/// point. If the player makes it through and flips the destination switch they get the reward (upgrade schematic)
/// If they take damage, they must return to start. The destination switch won't respond until they return through
/// the exit.
/// </summary>
public class SchematicChallengeEncounter : Encounter
{
    [Header("Schematic Challenge")]
    [SerializeField]
    [Tooltip("The switch that ends the challenge in success.")]
    private StepSwitch destinationSwitch;

    [NotNull]
    [SerializeField]
    [Tooltip("Reference to the doorInteractable to send the user through on failure.")]
    private DoorInteractable failureDoor;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private TalkInteractable questGiverTalkInteractable;

    [NotNull(IgnorePrefab = true)]
    [SerializeField]
    private SpeechDialogueNode failTalkNode;

    /// <summary>
    /// Cleared on every InProgress entry, so a retry starts without the earlier damage.
    /// </summary>
    private bool playerHasTakenDamage = false;

    protected override void OnInProgressEnter()
    {
        base.OnInProgressEnter();
        this.playerHasTakenDamage = false;
        this.destinationSwitch.enabled = true;

        // Paired with the RemoveListener in OnInProgressExit, which reaches player 0's Health
        // through the same GetComponent chain.
        Player.FromIndex(0).PlayerObject.GetComponent<Fighter>().GetComponent<HealthUser>().Health.NotificationListeners.AddListener(this);
    }

    protected override void OnInProgressExit()
    {
        base.OnInProgressExit();
        Player.FromIndex(0).PlayerObject.GetComponent<Fighter>().GetComponent<HealthUser>().Health.NotificationListeners.RemoveListener(this);
    }

    protected override bool CheckForSuccess()
    {
        // Damage outranks the switch: if both happened, the result is failure.
        if (this.playerHasTakenDamage)
        {
            return false;
        }

        return this.destinationSwitch.IsOn;
    }

    protected override bool CheckForFailure()
    {
        return this.playerHasTakenDamage;
    }

    protected override void OnFailEnter()
    {
        base.OnFailEnter();
        // ForceUserToExit is passed to FadeIn as its callback.
        GearFade.Instance.FadeIn(this.ForceUserToExit);
        this.questGiverTalkInteractable.SetNextTextNode(this.failTalkNode);
    }

    private void ForceUserToExit()
    {
        Player player = Player.FromIndex(0);
        InteractableUser user = player.PlayerObject.GetComponent<InteractableUser>();
        // If the player has no InteractableUser, the player is not moved.
        if (user != null)
        {
            // The door's flags are set before the user is told to use it, so the walk-out and
            // close apply to this use.
            this.failureDoor.NextUserShouldWalkOutOfDoor = true;

            this.failureDoor.GetComponent<Door>().CloseAfterUserLeavesDoor = true;
            user.StartUsingInteractableWhenAble(this.failureDoor);
        }
    }

    protected class SchematicChallengeEncounterStateMachine : Encounter.EncounterStateMachine
    {
        /// <summary>
        /// Disabling the switch as well as setting the flag keeps a later flip from counting.
        /// </summary>
        private static void Handle(StateMachine.Instance instance, Health.Notify.DamageReceived msg)
        {
            var encounter = (SchematicChallengeEncounter)instance.User;
            encounter.playerHasTakenDamage = true;
            encounter.destinationSwitch.enabled = false;
        }

        protected class InProgress : Encounter.EncounterStateMachine.InProgress
        {
            private static void Enter(StateMachine.Instance instance)
            {
                // Each Enter in this chain logs and changes state at once, so InProgress reaches
                // HackPlaying in one step.
                StateMachine.ChangeState<SchematicChallengeEncounter.SchematicChallengeEncounterStateMachine.InProgress.PlayingCinematic>(instance);
            }

            protected class PlayingCinematic : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Debug.Log("PlayingCinematic");
                    StateMachine.ChangeState<SchematicChallengeEncounter.SchematicChallengeEncounterStateMachine.InProgress.ShowObjectiveDelay>(instance);
                }
            }

            protected class ShowObjectiveDelay : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Debug.Log("ShowingObjective");
                    StateMachine.ChangeState<SchematicChallengeEncounter.SchematicChallengeEncounterStateMachine.InProgress.HackPlaying>(instance);
                }
            }

            protected class HackPlaying : StateMachine.State
            {
                private static void Enter(StateMachine.Instance instance)
                {
                    Debug.Log("Playing");
                }

                private static void Handle(StateMachine.Instance instance, CommonMessages.Update msg)
                {
                    // Forwards Update with StateNextHandler, so update handling beyond this state
                    // still runs.
                    StateMachine.StateNextHandler(instance, ref msg);
                }
            }
        }
    }
}
