/*
 * Has the companion scan a series of points. At the start it speaks an opening line. When that
 * dialogue completes, a coroutine walks it through each scan point's move nodes in order, speaks
 * that point's line and waits for it to finish, pausing half a second between points. After the
 * last point it calls EndCinematic, which is the only way this open-ended cinematic stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelbeTiaGames;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Events;

public class FoundersRuneScanCinematic : CinematicManager
{
    /// <summary>
    /// One stop in the scan: its nodes are walked in list order, then its line is spoken on
    /// arrival.
    /// </summary>
    [Serializable]
    private class ScanPoint
    {
        public List<Node> ScanMovePoints;
        public DialogueNode TalkNode;
    }

    [Header("Shrine Door Open Cinematic")]
    [SerializeField]
    private ScanPoint[] scanPoints;

    [NotNull]
    [SerializeField]
    private DialogueNode startTalkingNode;

    /// <summary>
    /// Set by TalkScanNode and cleared by the talk callback; the coroutine polls it each frame.
    /// </summary>
    private bool isCompanionScanningNode;

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1);  // let it run until the cinematic is completed by behaviors.

        // At time 0, the opening line starts as soon as playback begins.
        this.AddCinematicEvent(0f, this.SpeakCompanionRoot);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        this.isCompanionScanningNode = false;
    }

    private void SpeakCompanionRoot()
    {
        this.ControlledCompanion.Talk(this.startTalkingNode, -1f, this.HandleTalkComplete);
    }

    private void HandleTalkComplete(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.StartCoroutine(this.ScanAllPoints());
    }

    private IEnumerator ScanAllPoints()
    {
        yield return new WaitForSeconds(0.5f);
        // With no scan points, the cinematic ends after the initial half-second wait.
        for (int i = 0; i < this.scanPoints.Length; i++)
        {
            foreach (Node scanNode in this.scanPoints[i].ScanMovePoints)
            {
                yield return this.WalkToScanPoint(scanNode);
            }
            
            yield return this.TalkScanNode(this.scanPoints[i].TalkNode);
            yield return new WaitForSeconds(0.5f);
        }

        this.EndCinematic();
    }

    private IEnumerator WalkToScanPoint(Node scanMovePoint)
    {
        // The companion arrives within 2 units and slows within 5. For example, at 3 units the
        // factor is 9/25, which gives a throttle of 0.72 out of 2.
        while (!CinematicManager.TickFighterMoveToDestination(this.ControlledCompanion, scanMovePoint.TopDownPosition, 2f, 4f, 5f * 5f))
        {
            // Make hero look at Companion during the sequence.
            TopDown2DVector vectorToCompanion = this.ControlledCompanion.Root.TopDownPosition - this.ControlledHero.Root.TopDownPosition;
            this.ControlledHero.WantsTo.FaceDirection = vectorToCompanion.GameSpaceXY.normalized;

            yield return new WaitForFixedUpdate();
        }

        // The throttle is zeroed again after arrival, before the half-second pause.
        this.ControlledCompanion.WantsTo.MoveThrottle = 0f;
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator TalkScanNode(DialogueNode scanTalkNode)
    {
        this.isCompanionScanningNode = true;
        this.ControlledCompanion.Talk(scanTalkNode, -1f, this.HandleScanNodeTalkComplete);
        while (this.isCompanionScanningNode)
        {
            yield return null;
        }
    }

    private void HandleScanNodeTalkComplete(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.isCompanionScanningNode = false;
    }
}
