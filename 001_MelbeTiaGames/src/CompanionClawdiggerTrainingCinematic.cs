/*
 * Runs an open-ended companion tutorial. At 0.5 seconds the companion shouts a trap line, and at 2
 * seconds a coroutine walks it to the dig point and has it speak there. When that dialogue
 * completes, the cinematic ends and a chain of hint coroutines starts. The companion repeats a
 * remote-control tip until it is no longer AI controlled, then a clawdigger tip until it has a
 * claw target, with a helper glow from the second hint on. The glow turns off once the dig switch
 * becomes active and enabled.
 */
using System;
using System.Collections;
using MelbeTiaGames;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Events;

public class CompanionClawdiggerTrainingCinematic : CinematicManager
{
    /// <summary>
    /// Groups the walk target, the line spoken there, and the switch whose activation ends the hint
    /// loop.
    /// </summary>
    [Serializable]
    private class DigPoint
    {
        public Node MovePoint;
        public DialogueNode TalkNode;
        public OnOffSwitch SwitchToDigUp;
    }

    [Header("Clawdigger Tutorial")]
    [SerializeField]
    private DigPoint digPoint;
    
    [NotNull]
    [SerializeField]
    private DialogueNode trapTalkingNode;

    [NotNull]
    [SerializeField]
    private DialogueNode remoteControlShoutNode;

    [NotNull]
    [SerializeField]
    private DialogueNode clawDiggerTrainNode;

    [NotNull]
    [SerializeField]
    private DialogueNode clawDiggerShoutNode;

    [NotNull]
    [SerializeField]
    private float secondsBetweenShoutTips = 7.5f;

    [NotNull]
    [SerializeField]
    private GameObject helperGlow;


    /// <summary>
    /// Set before the dig-point talk and cleared by its completion callback. TalkAtDigNode waits on
    /// it.
    /// </summary>
    private bool isCompanionAtDigNode;

    protected override void Initialize()
    {
        base.Initialize();
        this.helperGlow.SetActive(false);
    }

    protected override void SetupCinematicTimeline()
    {
        // With -1 the playback loop never ends on its own; HandleRemoteControlTalkComplete calls
        // EndCinematic instead.
        this.SetDuration(-1);  // let it run until the cinematic is completed by behaviors.

        this.AddCinematicEvent(0.5f, this.ShoutTrap);
        this.AddCinematicEvent(2f, this.BeginTutorialSequence);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        this.isCompanionAtDigNode = false;
    }

    private void ShoutTrap()
    {
        this.ControlledCompanion.Talk(trapTalkingNode, 2f);
    }

    private void BeginTutorialSequence()
    {
        this.StartCoroutine(this.TalkAtDigPoint());
    }

    private IEnumerator TalkAtDigPoint()
    {
        yield return new WaitForSeconds(0.5f);
        yield return WalkToDigPoint(this.digPoint.MovePoint);
        yield return this.TalkAtDigNode(this.digPoint.TalkNode);
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator WaitForRemoteControlUse()
    {
        float elapsedSeconds = 0f;
        // Example: with secondsBetweenShoutTips at 7.5, the tip repeats roughly every 7.5 seconds
        // of frame time while the companion stays AI controlled. The counter resets after each
        // shout.
        while(this.ControlledCompanion.IsAIControlled)
        {
            if(elapsedSeconds > this.secondsBetweenShoutTips)
            {
                this.ControlledCompanion.Talk(this.remoteControlShoutNode, 4f);
                elapsedSeconds = 0f;
            }

            elapsedSeconds += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(1f);
        this.ControlledCompanion.Talk(this.clawDiggerTrainNode, 4f);

        // Started as a separate coroutine rather than yielded, so this coroutine finishes here.
        this.StartCoroutine(this.WaitForClawdiggerUse());
    }
    
    private IEnumerator WaitForClawdiggerUse()
    {
        float elapsedSeconds = 0f;
        int numHints = 0;
        while(!this.ControlledCompanion.HasClawFishTarget)
        {
            // The glow follows the hint count. The first hint sets it off; from the second hint
            // on, about 15 seconds in at the default interval, it stays on.
            if(elapsedSeconds > this.secondsBetweenShoutTips)
            {
                numHints++;
                this.ControlledCompanion.Talk(this.clawDiggerShoutNode, 4f);
                
                // Only show the glow after 2 attempts.
                this.helperGlow.SetActive(numHints >= 2);
                elapsedSeconds = 0f;
            }

            elapsedSeconds += Time.deltaTime;
            yield return null;
        }

        // Wait until we move to clawdigger stage 2.
        while(!this.digPoint.SwitchToDigUp.isActiveAndEnabled)
        {
            yield return null;
        }

        // Reached only once the companion has a target and the dig switch is active and enabled in
        // the hierarchy.
        this.helperGlow.SetActive(false);
        yield return new WaitForSeconds(0.25f);
    }

    private IEnumerator WalkToDigPoint(Node scanMovePoint)
    {
        // The companion arrives within 2 units (4 squared) and slows inside 5 units. Each tick
        // waits for the next physics step while the hero turns to face the companion.
        while (!CinematicManager.TickFighterMoveToDestination(this.ControlledCompanion, scanMovePoint.TopDownPosition, 2f, 4f, 5f * 5f))
        {
            // Make hero look at Companion during the sequence.
            TopDown2DVector vectorToCompanion = this.ControlledCompanion.Root.TopDownPosition - this.ControlledHero.Root.TopDownPosition;
            this.ControlledHero.WantsTo.FaceDirection = vectorToCompanion.GameSpaceXY.normalized;

            yield return new WaitForFixedUpdate();
        }

        this.ControlledCompanion.WantsTo.MoveThrottle = 0f;
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator TalkAtDigNode(DialogueNode talkAtDigNode)
    {
        this.isCompanionAtDigNode = true;
        // The completion callback both clears the wait flag and ends the cinematic.
        this.ControlledCompanion.Talk(talkAtDigNode, -1f, this.HandleRemoteControlTalkComplete);
        while (this.isCompanionAtDigNode)
        {
            yield return null;
        }
    }

    private void HandleRemoteControlTalkComplete(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.isCompanionAtDigNode = false;
        // These hint coroutines run on this component separately from the playback coroutine, so
        // the EndCinematic call on the next line does not stop them.
        this.StartCoroutine(this.WaitForRemoteControlUse());
        
        // Once we're done talking, just end the cinematic.
        this.EndCinematic();
    }
}
