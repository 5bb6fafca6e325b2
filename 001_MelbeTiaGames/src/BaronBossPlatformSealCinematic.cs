/*
 * Plays a 13-second scripted sequence in the Baron final boss encounter. The hero walks to a seal
 * and the camera frames the core, then the core and hero. The seal fires its beam, the screen
 * flashes white, and the hero moves onto the platform that holds the destination seal.
 * SetupCinematicTimeline schedules timed callbacks on the base CinematicManager, and the walk
 * itself runs as a coroutine ticked every physics step. While the hero is still walking, each tick
 * rewrites FaceDirection, so it overrides the facing callbacks at 1s and 4s. OnCinematicStarted
 * and OnCinematicComplete work as a pair: the parent saved at start is restored at the end, and AI
 * engagement is switched off and then back on.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;

public class BaronBossPlatformSealCinematic : CinematicManager {

  [Header("Baron Boss Platform Seal Cinematic")]

  [NotNull, SerializeField, Tooltip("")] private Transform coreAndHeroCameraTarget;
  [NotNull, SerializeField, Tooltip("")] private Transform coreCameraTarget;
  [NotNull, SerializeField, Tooltip("")] private Transform walkDestination;
  [NotNull, SerializeField, Tooltip("")] private SoundEffect coreBeamSFX;
  [NotNull(IgnorePrefab = true), SerializeField, Tooltip("")] private VaultSeal vaultSeal;
  [NotNull(IgnorePrefab = true), SerializeField, Tooltip("")] private VaultSeal destinationSeal;

  /// <summary>
  /// Re-evaluated on every access rather than cached; the as-cast gives null when the current
  /// room's encounter is of another type.
  /// </summary>
  private BaronFinalBossEncounter BaronFinalBossEncounter { get { return LevelManager.Instance.CurrentRoom.Encounter as BaronFinalBossEncounter; } }
  /// <summary>
  /// Holds the parent between OnCinematicStarted and OnCinematicComplete; it is null outside a
  /// running cinematic.
  /// </summary>
  private Transform initialParent;

  protected override void SetupCinematicTimeline() {

    Boss boss = this.BaronFinalBossEncounter.Boss;
    SetActor(boss.gameObject, 0);
    SetDuration(13f);
    // The walk and the first camera move both start at 0s. The 3s camera move reaches the core
    // just as the 2s move to the core-and-hero target begins at 3s, and that move ends at 5s.
    AddCinematicEvent(0f, WalkHeroToSealEvent);
    AddCinematicEvent(0f, MoveCameraToCore);
    AddCinematicEvent(1f, FaceTowardsCore);
    AddCinematicEvent(3f, MoveCameraToCoreAndHero);
    AddCinematicEvent(4f, FaceTowardsCamera);
    AddCinematicEvent(6f, StartBeamFX);
    AddCinematicEvent(8f, StartVaultFade);
    AddCinematicEvent(11f, SwitchToNewPlatform);
  }

  protected override void OnCinematicStarted() {
    base.OnCinematicStarted();
    SoundManager.Instance.PlaySound2D(coreBeamSFX);
    this.initialParent = this.transform.parent;
    // Moves the object under its grandparent with worldPositionStays true, so it keeps its world
    // position. It needs a parent, because transform.parent.parent is read.
    this.transform.SetParent(this.transform.parent.parent, true);
    LevelManager.Instance.CurrentRoom.SetAIEngagement(false, false);
  }

  protected override void OnCinematicComplete() {
    base.OnCinematicComplete();
    this.transform.SetParent(this.initialParent, true);
    this.initialParent = null;
    LevelManager.Instance.CurrentRoom.SetAIEngagement(true, false);
  }

  private void MoveCameraToCoreAndHero() {
    CameraMarker.transform.DOMove(this.coreAndHeroCameraTarget.position, 2f);
  }

  private void MoveCameraToCore() {
    CameraMarker.transform.DOMove(this.coreCameraTarget.position, 3f);
  }

  private void WalkHeroToSealEvent() {
    this.StartCoroutine(this.WalkHeroToSeal());
  }

  private IEnumerator WalkHeroToSeal() {
    // Ticks once per physics step until the hero is in range, and reads walkDestination again on
    // every step.
    while (!this.TickWalkHeroToPosition(new TopDown2DVector(this.walkDestination.position), Vector2.up)) {
      yield return new WaitForFixedUpdate();
    }
  }

  private bool TickWalkHeroToPosition(TopDown2DVector destination, Vector2 endingFaceDirection) {

    // Both limits compare against squared distance. A value of 4 stops the walk within 2 units,
    // and 1024 gives full throttle at 32 units or more.
    float distanceThreshold = 4f;
    float stopSpeedSoftCapDistance = 1024f;

    TopDown2DVector directionToDestination = destination - ControlledHero.Root.TopDownPosition;
    float distance = directionToDestination.GameSpaceXY.sqrMagnitude;
    if (distance > distanceThreshold) {

      ControlledHero.WantsTo.MoveDirection = directionToDestination.GameSpaceXY.normalized;
      ControlledHero.WantsTo.FaceDirection = ControlledHero.WantsTo.MoveDirection;
      // Mathf.Lerp clamps t to 0..1, so throttle scales from 0.2 near the stop radius up to 1. For
      // example, squared distance 256 (16 units) gives t = 0.25 and a throttle of 0.4.
      ControlledHero.WantsTo.MoveThrottle = Mathf.Lerp(0.2f, 1f, distance / stopSpeedSoftCapDistance);
      return false;
    } else {

      ControlledHero.WantsTo.MoveThrottle = 0f;
      ControlledHero.WantsTo.FaceDirection = endingFaceDirection;
      return true;
    }
  }

  private void FaceTowardsCore() {
    ControlledHero.WantsTo.FaceDirection = Vector2.up;
  }

  private void FaceTowardsCamera() {
    ControlledHero.WantsTo.FaceDirection = Vector2.down;
  }

  private void StartBeamFX() {
    this.vaultSeal.ShootLaser(VaultSealLaserFX.AnimSequence.VaultBeamUp);
  }

  private void StartVaultFade() {
    CameraManager.Instance.PerformGenericWhiteBloomFlash(3f, 0.25f, 1f, null);
  }

  private void SwitchToNewPlatform() {

    // Move to new platform
    BaronFinalBossEncounter encounter = LevelManager.Instance.CurrentRoom.Encounter as BaronFinalBossEncounter;
    encounter.CleanUpForMovingBetweenPlatforms();
    // Both platforms are found on the seals' parent transforms, not on the seals themselves.
    BaronBossPlatform oldPlatform = this.vaultSeal.transform.parent.GetExpectedComponent<BaronBossPlatform>();
    BaronBossPlatform newPlatform = this.destinationSeal.transform.parent.GetExpectedComponent<BaronBossPlatform>();
    encounter.SetPlatformEnabled(oldPlatform, false);
    encounter.SetPlatformEnabled(newPlatform, true);
    encounter.RefreshVaultSealAnimTemplatesForActivePlatform(newPlatform);
    // The hero is placed on the destination seal only after the new platform is enabled and its
    // templates are refreshed; the teleport message follows the snap.
    ControlledHero.SnapTo2D(this.destinationSeal.Root.TopDownPosition);

    // Teleport into position
    ControlledHero.SendMsg(new Hero.Messages.TeleportInForBaronPlatform());
  }
}
