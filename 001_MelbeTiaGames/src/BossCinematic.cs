/*
 * A shared base for boss cinematics that stores the boss in actor slot 0. It gives subclasses
 * helpers to face the boss, toggle the HUD boss display, make the boss sprites glow, play the
 * victory stinger and queue a hero cheer. SetBossActor has to run before any helper that reads
 * Boss, because Boss fetches the component from that slot on every access.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using UnityEngine;

public abstract class BossCinematic : CinematicManager {
  private const int BossActorIndex = 0;

  [SerializeField, Tooltip("Reference to the material used to glow the boss after he's killed.")] private Material bossGlowMaterial;
  [SerializeField, Tooltip("Sound effect to play when beating bosses.")] private SoundEffect beatBossStinger;

  protected Boss Boss { get { return this.GetActor(BossCinematic.BossActorIndex).GetComponent<Boss>(); } }
  public BossEncounter BossEncounter { get; set; }

  public void SetBossActor(GameObject boss) {
    this.SetActor(boss, BossCinematic.BossActorIndex);
  }

  protected void FaceTowardsBoss() {
    var heroToBossDirection = (this.Boss.Root.TopDownPosition - ControlledHero.Root.TopDownPosition).WorldSpaceVector;
    ControlledHero.WantsTo.FaceDirection = heroToBossDirection.normalized;
  }

  /// <summary>
  /// Does nothing when the spawned HUD is not of the expected HUD type.
  /// </summary>
  protected void SetBossDisplayEnabled(bool enable) {
    var hud = LevelManager.Instance.SpawnedHUD as MelbeTiaGames.Sparklite.UI.HUD;
    if (hud != null) {
      if (enable) {
        hud.ShowBossDisplay(this.Boss);
      } else {
        hud.HideBossDisplay();
      }
    }
  }

  protected void GlowBoss(float duration) {
    // Apply a bright shadow on top of all the boss renderers.
    if (this.bossGlowMaterial != null) {
      // Each renderer gets the glow material, starts fully transparent and fades to white over
      // duration seconds. Without a glow material, nothing changes.
      foreach (var spriteRenderer in this.Boss.RenderersToGlow) {
        spriteRenderer.material = this.bossGlowMaterial;
        spriteRenderer.color = Color.clear;
        spriteRenderer.DOColor(Color.white, duration);
      }
    }
  }

  protected void PlayBeatBossStinger() {
    SoundManager.Instance.PlaySound2D(this.beatBossStinger);
  }

  protected void CheerAda() {
    ControlledHero.WantsToHero.EnqueueCheerEmote();
  }
}
