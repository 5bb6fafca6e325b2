/*
 * Plays a camera-driven reveal of a collected beat. After a pause the camera glides to this
 * object, the matching beat appears on the band stand and the band leader speaks. Once the
 * dialogue finishes, the camera returns to the hero and the cinematic ends. Control passes through
 * two coroutines linked by the dialogue-completion callback. CollectedBeatID is read after the
 * first pan, so it must be assigned by then.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

public class BeatsIntroCinematic : CinematicManager {

  [Header("Beats Intro Cinematic")]
  [SerializeField] private BandStandBeats bandStand;
  [SerializeField] private Talker bandLeader;
  [SerializeField] private DialogueNode bandLeaderNode;

  /// <summary>
  /// One-based: 0 or less shows no beat, and a value n reveals band stand slot n - 1.
  /// </summary>
  public int CollectedBeatID { get; set; }

  protected override void SetupCinematicTimeline() {
    // The end comes from PanBackAndEnd calling EndCinematic after the band leader's dialogue
    // completes.
    SetDuration(-1);
    AddCinematicEvent(0f, StopControllingRobot);
  }

  protected override void OnCinematicStarted() {
    base.OnCinematicStarted();
    ControlledHero.WantsTo.FaceDirection = Vector2.down;
    // Runs alongside the timeline: 2s pause, camera pan, beat reveal, 2s more, then the shout.
    this.StartCoroutine(this.WaitForCameraPanThenShout());
  }

  private IEnumerator WaitForCameraPanThenShout() {
    yield return new WaitForSeconds(2f);

    var beatPosition = this.transform.position;
    yield return this.LerpCameraToDestination(beatPosition);
    if (this.CollectedBeatID > 0) {
      this.bandStand.SetDrumbBeatVisible(this.CollectedBeatID - 1, true, true);
    }

    yield return new WaitForSeconds(2f);
    this.ShoutBandLeader();
  }

  private void StopControllingRobot() {
    ControlledHero.WantsToHero.UseCompanion = false;
  }

  private void TurnToBeats() {
    // Maybe kinda needless. Hero will naturally turn to band leader
  }

  private void TurnToBandLeader() {
    var heroWorldPosition = this.bandLeader.GetComponent<WorldObject>().Root.TopDownPosition - ControlledHero.Root.TopDownPosition;
    var faceDirection = heroWorldPosition.WorldSpaceVector;
    ControlledHero.WantsTo.FaceDirection = faceDirection.normalized;
  }

  private void ShoutBandLeader() {
    this.bandLeader.Speak(this.bandLeaderNode, null, HandleShoutCompleted);
  }

  private void HandleShoutCompleted(DialogueNode nodeSpoken, DialogueNode nextNode) {
    this.StartCoroutine(this.PanBackAndEnd());
  }

  private IEnumerator PanBackAndEnd() {
    yield return new WaitForSeconds(0.2f);

    // Pan to hero before ending cutscene
    var heroPosition = ControlledHero.transform.position;
    // The hero's position is taken when this step runs, after the 0.2s pause.
    yield return this.LerpCameraToDestination(heroPosition);

    this.EndCinematic();
  }

  private IEnumerator LerpCameraToDestination(Vector2 destination) {
    // Squared-distance test: below 20000 (about 141 units) the move takes a flat 1s without motion
    // blur.
    var isCrossingSmallDistance = (destination - (Vector2)this.CameraMarker.transform.position).sqrMagnitude < 20000f;

    // Longer moves run at 600 units per second; a target 1200 units away gives a 2s move with blur
    // on.
    var moveDuration = isCrossingSmallDistance ? 1f : this.GetCameraLerpTimeToReachDestinationAtSpeed(600f, destination);
    CameraManager.Instance.SetMotionBlurEnabled(!isCrossingSmallDistance);
    // DOMove receives the Vector2 destination as a Vector3 with z set to 0.
    this.CameraMarker.transform.DOMove(destination, moveDuration).SetEase(Ease.InOutSine);

    yield return new WaitForSeconds(moveDuration);
    // Blur is switched off after the wait, whichever branch was taken.
    CameraManager.Instance.SetMotionBlurEnabled(false);
  }

  private float GetCameraLerpTimeToReachDestinationAtSpeed(float speedInPixelsPerSec, Vector2 destination) {
    var distanceFromCameraToTarget = (destination - (Vector2)this.CameraMarker.transform.position).magnitude;
    return distanceFromCameraToTarget / speedInPixelsPerSec;
  }
}
