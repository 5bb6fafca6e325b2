/*
 * Plays a short boss reveal that closes the demo. The hero walks in, the door slams, the hero
 * looks at the door and then the boss, the boss roars with a rumble, and at 4.5s the EndDemo scene
 * loads. A listener added at start on the camera library's cinematic-finished event also loads the
 * Title scene when that event fires.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class BossDemoCinematic : BossCinematic {

  [Header("Boss Cinematic")]
  [NotNull, SerializeField] private Node walkNode;
  [NotNull, SerializeField] private Door doorToShut;
  [NotNull, SerializeField] private RumbleInfo bossRumble;
  [NotNull, SerializeField] private SoundEffect bossRoar;

  protected override void SetupCinematicTimeline() {
    SetDuration(9.5f);
    AddCinematicEvent(0.75f, StopHeroWalking);
    AddCinematicEvent(0.75f, FaceTowardsBoss);

    AddCinematicEvent(1f, SlamDoor);
    AddCinematicEvent(1.4f, TurnToDoor);

    AddCinematicEvent(2.5f, FaceTowardsBoss);
    AddCinematicEvent(3f, PlayBossRoar);
    AddCinematicEvent(3.25f, DoRumbleRumble);

    AddCinematicEvent(4.5f, ShowThanksForPlaying);
  }

  protected override void OnCinematicStarted() {
    base.OnCinematicStarted();

    Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.GetComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics>().OnCinematicFinished.AddListener(this.LoadTitleScene);
    // The walk starts before any timeline event. Its direction is computed once here and not
    // updated, and StopHeroWalking ends it at 0.75s.
    WalkHeroToWalkPoint();
  }

  private void WalkHeroToWalkPoint() {
    var heroWorldPosition = this.walkNode.TopDownPosition - ControlledHero.Root.TopDownPosition;
    var moveDirection = heroWorldPosition.WorldSpaceVector;
    ControlledHero.WantsTo.MoveDirection = moveDirection.normalized;
    ControlledHero.WantsTo.FaceDirection = ControlledHero.WantsTo.MoveDirection;
    // Quarter throttle; nothing changes the speed until StopHeroWalking sets it to 0 at 0.75s.
    ControlledHero.WantsTo.MoveThrottle = 0.25f;
  }

  private void StopHeroWalking() {
    ControlledHero.WantsTo.MoveThrottle = 0f;
  }

  private void SlamDoor() {
    doorToShut.SendMsg(new Door.Messages.Close());
  }

  private void TurnToDoor() {
    // Normalised direction from the hero to the door, taken at 1.4s, after the door was sent its
    // close message at 1s.
    var heroToDoorWorldDirection = (doorToShut.Root.TopDownPosition - ControlledHero.Root.TopDownPosition).WorldSpaceVector;
    ControlledHero.WantsTo.FaceDirection = heroToDoorWorldDirection.normalized;
  }

  private void PlayBossRoar() {
    SoundManager.Instance.PlaySound2D(bossRoar);
  }

  private void DoRumbleRumble() {
    RumbleManager.Instance.StartRumble(ControlledHero.transform.position, bossRumble);
  }

  private void ShowThanksForPlaying() {
    // Runs at 4.5s, well before the 9.5-second duration set in SetupCinematicTimeline.
    SceneLoader.LoadScene("EndDemo", null, false);
  }

  private void LoadTitleScene() {
    SceneLoader.LoadScene("Title", null, false);
  }
}
