/*
 * Runs a short scripted walk for the companion robot. The timeline fires at 0.2 s, and
 * MoveRobotToEscapePod waits another 0.5 s. It then steers the companion each frame with
 * TickRobotMoveToDestination until it is in range of robotExitNode, turns it to face down and
 * starts commonDialogueNode. The dialogue's completion callback ends the cinematic, and
 * OnCinematicComplete then sends PauseControl to the companion's Brain.
 */
using MelbeTiaGames.Sparklite;

using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TutorialAbandonShipBeginCinematic : CinematicManager
{
    [Header("AbandonShip Begin Cinematic")]
    [NotNull, SerializeField]
    private DialogueNode commonDialogueNode = null;

    [NotNull, SerializeField]
    private Node robotExitNode = null;

    /// <summary>
    /// Squared distances: the robot stops within 4 units (16) and ramps its throttle over 20 units
    /// (400).
    /// </summary>
    [SerializeField]
    private float stopDistanceSqr = 16.0f;

    [SerializeField]
    private float slowDownDistanceSqr = 400.0f;

    #region CinematicManager

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1);
        this.AddCinematicEvent(0.2f, this.StartRobotMovingToEsacpe);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        // Start as if we're a cinematic cutscene; ignore user controls.
        this.ControlledHero.WantsTo.MoveThrottle = 0f;
        // Holds the hero still and facing left for the whole cinematic.
        this.ControlledHero.WantsTo.FaceDirection = Vector2.left;
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();

        // Reaches the companion through player 0's Hero, not through ControlledCompanion, and
        // passes this cinematic as the external controller.
        Player.FromIndex(0).PlayerObject.GetComponent<Hero>().Companion.gameObject.GetComponentInChildren<Brain>().SendMsg(new Brain.Messages.PauseControl{ ExternallyControllingObject = this });
    }

    #endregion CinematicManager

    private void StartRobotMovingToEsacpe()
    {
        this.StartCoroutine(this.MoveRobotToEscapePod());
    }

    private IEnumerator MoveRobotToEscapePod()
    {
        yield return new WaitForSeconds(0.5f);
        while (this.TickRobotMoveToDestination(this.robotExitNode.TopDownPosition, this.stopDistanceSqr, this.slowDownDistanceSqr) == false)
        {
            // Polls once per frame with no timeout.
            yield return null;
        }

        // TickRobotMoveToDestination leaves the throttle set on arrival, so it is zeroed here.
        this.ControlledCompanion.WantsTo.FaceDirection = ((Vector2Int)Vector2Int.down);
        this.ControlledCompanion.WantsTo.MoveThrottle = 0f;

        yield return new WaitForSeconds(0.1f);
        this.ControlledCompanion.Talk(this.commonDialogueNode, -1, this.HandleCommonNodeComplete);
    }

    private void HandleCommonNodeComplete(DialogueNode previous, DialogueNode root)
    {
        this.EndCinematic();
    }

    #region Companion Movement

    private bool TickRobotMoveToDestination(TopDown2DVector destinationPosition, float completeDistanceSqr, float slowDownDistanceSqr)
    {
        TopDown2DVector diff = destinationPosition - this.ControlledCompanion.Root.TopDownPosition;
        if (diff.GameSpaceXY.sqrMagnitude > completeDistanceSqr)
        {
            this.ControlledCompanion.WantsTo.MoveDirection = diff.GameSpaceXY.normalized;
            this.ControlledCompanion.WantsTo.FaceDirection = this.ControlledCompanion.WantsTo.MoveDirection;
            // Throttle scales from 0 to 1 over 20 units, clamped by Lerp. At 10 units, t = 100 /
            // 400 = 0.25, which gives a throttle of 0.25.
            this.ControlledCompanion.WantsTo.MoveThrottle = Mathf.Lerp(0, 1.0f, diff.GameSpaceXY.sqrMagnitude / slowDownDistanceSqr);
            return false;
        }

        return true;
    }

    #endregion Companion Movement
}
