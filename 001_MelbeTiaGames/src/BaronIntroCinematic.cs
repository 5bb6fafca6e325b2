/*
 * Runs an 8-second scripted intro that hides the player, companion, HUD and cursor, pans the
 * camera and shows three enemy target objects one after another. When it completes, it reloads the
 * current scene, so the sequence repeats. Start launches the cinematic itself, and the timeline
 * callbacks drive the rest.
 */
using MelbeTiaGames.Tools;
using UnityEngine;

public class BaronIntroCinematic : CinematicManager {

  [Header("Baron Intro Cinematic")]
  [SerializeField] private Transform cameraTarget;
  [SerializeField] private GameObject enemyTargetLeftRocks, enemyTargetCrates, enemyTargetTopRocks;

  [NotNull, SerializeField] private Doodad baronDoodad;

  protected void Start()
  {
    this.StartCinematic();
    // The targets are hidden right after starting, and the earliest event that shows one runs at
    // 2.5s.
    this.enemyTargetLeftRocks.SetActive(false);
    this.enemyTargetTopRocks.SetActive(false);
    this.enemyTargetCrates.SetActive(false);
  }

  protected override void SetupCinematicTimeline()
  {
    SetDuration(8);
    AddCinematicEvent(0.2f, HideHero);
    AddCinematicEvent(0.2f, FixBaronShadow);
    AddCinematicEvent(0.2f, PanCamera);

    AddCinematicEvent(2.5f, TargetLeftRocks);
    AddCinematicEvent(3f, TargetCrates);
    AddCinematicEvent(4.5f, TargetTopRocks);
  }

  protected override void OnCinematicStarted()
  {
    base.OnCinematicStarted();
  }
  
  protected override void OnCinematicComplete()
  {
    base.OnCinematicComplete();
    RestartScene();
  }

  private void PanCamera()
  {
    // The offset is applied to the marker position at 0.2s and the pan lasts 8s, so it would end
    // at 8.2s, past the 8-second timeline.
    MoveCameraToPosition(this.CameraMarker.transform.position + new Vector3(210f, 140f, 0f), 8f, DG.Tweening.Ease.Linear);
  }

  private void TargetLeftRocks()
  {
    this.enemyTargetLeftRocks.SetActive(true);
  }

  private void TargetTopRocks()
  {
    this.enemyTargetTopRocks.SetActive(true);
  }

  private void TargetCrates()
  {
    this.enemyTargetCrates.SetActive(true);
  }

  private void HideHero()
  {
    GameObject Ada = Player.FromIndex(0).PlayerObject;
    // The companion is found by its instantiated clone name, so this lookup depends on that exact
    // object name existing in the scene.
    GameObject Bonk = GameObject.Find("Char_Companion(Clone)");
    Ada.gameObject.SetActive(false);
    Bonk.gameObject.SetActive(false);

    SparkliteDebug.IsHUDHidden = true;
    Cursor.visible = false;
  }

  private void FixBaronShadow()
  {
    this.baronDoodad.transform.position += new Vector3(0f, 0f, -16f);
  }

  private void RestartScene()
  {
    // Reloads the scene this object belongs to, by name, which restarts the intro through Start.
    SceneLoader.LoadScene (this.gameObject.scene.name, null, true);
  }
}
