/*
 * Runs the cinematic that ends the final Baron fight. The timeline raises the camera, removes the
 * seal lasers in the current room, and fires new lasers from every seal at the boss. It then
 * starts a fade-out coroutine that goes through white to black and loads the win scene. rumble is
 * started by the laser event and destroyed by the fade-out, and originalDarkColor is captured when
 * the cinematic starts.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Cinematic for the final boss, 'collapsing' the center of the castle.
/// </summary>
public class BossFinishCinematicBaronFinal : BossCinematic
{
    /// <summary>
    /// When true, white flashes go through CameraManager's bloom flash and do not use
    /// foregroundFadeSprite.
    /// </summary>
    [Header("Boss Finish Cinematic Baron Final")]
    [SerializeField] private bool useBloomForWhiteFades = false;

    [NotNull]
    [SerializeField]
    private SpriteRenderer fullscreenFadeSprite;

    [NotNull]
    [SerializeField]
    private SpriteRenderer foregroundFadeSprite;

    /// <summary>
    /// Set to black late in FadeOutSequence, so the screen is left black as the white overlay fades
    /// away.
    /// </summary>
    [NotNull]
    [SerializeField]
    private SpriteRenderer foregroundBlackBlockerSprite;
    
    // Controller rumble used throughout the cinematic
    [NotNull]
    [SerializeField]
    private RumbleInfo constantRumble;
    
    // Lasers for the fire seals
    [NotNull][SerializeField][Tooltip("")]
    private VaultSealLaserFX sealLaserPrefab;

    #region Private Variables

    /// <summary>
    /// Stopped and cleared in OnCinematicComplete if set.
    /// </summary>
    private Coroutine explosionSequenceCoroutine;

    /// <summary>
    /// The fade sprite's start colour with alpha 0, applied at start to hide that sprite.
    /// </summary>
    private Color originalDarkColor;

    /// <summary>
    /// Created in TurnOnAllBlastLasers and destroyed in FadeOutSequence, so that order of events is
    /// required.
    /// </summary>
    private RumbleSource rumble;

    #endregion

    /// <summary>
    /// Camera move at 1 s (a 2 s tween), seal lasers off at 2.5 s, blast lasers at 3.5 s, fade-out
    /// at 4.5 s. The win-scene load ends the cinematic.
    /// </summary>
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1.0f);
        this.AddCinematicEvent(1f, this.MoveCameraUp);

        this.AddCinematicEvent(1f + 1.5f, TurnOffAllSealLasers);
        this.AddCinematicEvent(2f + 1.5f, TurnOnAllBlastLasers);

        this.AddCinematicEvent(1f + 1.5f + 1f + 1f, BeginFadeOutSequence);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        this.originalDarkColor = this.fullscreenFadeSprite.color;
        this.originalDarkColor.a = 0f;
        this.fullscreenFadeSprite.color = originalDarkColor;

        // Hack around the visual jump at the end of the fire intro
        (this.Boss as BaronFinal).HACK_StopAllBaronCoroutines();

        MusicManager.Instance.StopMusic(1f);
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();

        if (this.explosionSequenceCoroutine != null)
        {
            this.StopCoroutine(this.explosionSequenceCoroutine);
            this.explosionSequenceCoroutine = null;
        }

        SetBossDisplayEnabled(false);
    }

    private void MoveCameraUp()
    {
        // Move camera slowly upwards
        this.MoveCameraToPosition(this.transform.position + Vector3.up * 64f, 2f, DG.Tweening.Ease.InOutSine);
    }

    /// <summary>
    /// Kills the active platform's laser first, then every VaultSeal laser in the current room,
    /// destroying them immediately.
    /// </summary>
    private void TurnOffAllSealLasers()
    {
        // Kill current laser
        BaronFinalBossEncounter bossEncounter = this.BossEncounter as BaronFinalBossEncounter;
        bossEncounter.CurrentPlatform.KillLaser();

        // Kill all other lasers in the room
        Room currentRoom = LevelManager.Instance.CurrentRoom;
        VaultSeal[] vaultSeals = currentRoom.GetComponentsInChildren<VaultSeal>();
        foreach (VaultSeal seal in vaultSeals)
        {
            seal.KillLaser(destroyImmediately: true);
        }
    }

    private void TurnOnAllBlastLasers()
    {
        // Start rumble
        BaronFinalBossEncounter bossEncounter = this.BossEncounter as BaronFinalBossEncounter;
        // This rumble lasts until FadeOutSequence destroys it, about 2 s into that sequence.
        this.rumble = RumbleManager.Instance.StartRumble(this.ControlledHero.transform.position, this.constantRumble);

        // Fire all seals simultaneously
        List<WorldObject> laserSources = new List<WorldObject>();
        laserSources.Add(bossEncounter.CurrentPlatform.VaultSeal);

        Room currentRoom = LevelManager.Instance.CurrentRoom;
        VaultSeal[] allSeals = currentRoom.GetComponentsInChildren<VaultSeal>();
        laserSources.AddRange(allSeals);

        // Each laser spawns at its source facing -90 and is attached with its position and heading
        // reset. It is activated before it gets its target and animation, and it aims at the boss
        // root.
        foreach (WorldObject object2d in laserSources)
        {
            // Spawn laser at the seal
            VaultSealLaserFX laser = WorldObject.Spawn2D(
                this.sealLaserPrefab,
                object2d.Root.TopDownPosition,
                -90f);

            // Attach to the seal - we want the laser to move with the seal if the camera moves
            laser.AttachTo(object2d.Root, keepCurrentPosition: false, keepCurrentFaceHeading: false);

            laser.gameObject.SetActive(true);

            // Set the target and start the charge
            laser.SetTarget(this.Boss.Root);
            laser.StartAnimation(VaultSealLaserFX.AnimSequence.VaultBeamUp);
        }
    }

    private void BeginFadeOutSequence()
    {
        this.StartCoroutine(this.FadeOutSequence());
    }

    /// <summary>
    /// Timeline: a 4 s flash starts, and at 3 s the overlay is also reset to clear white and
    /// tweened to white over 1 s. The rumble ends at 4 s. At 5 s the weather clears, the blocker
    /// turns black, and the white fades out over 2 s. The win scene loads at 7.5 s.
    /// </summary>
    private IEnumerator FadeOutSequence()
    {
        Color alphaWhite = Color.white;
        alphaWhite.a = 0f;

        this.PerformForegroundWhiteFlash(4f, 0.25f, 0.25f);

        yield return new WaitForSeconds(3f);

        this.foregroundFadeSprite.color = alphaWhite;
        this.foregroundFadeSprite.DOColor(Color.white, 1f);

        yield return new WaitForSeconds(1f);

        Destroy(this.rumble.gameObject);

        yield return new WaitForSeconds(1f);
        ((GameLevelManager)LevelManager.Instance).Zone.PlayWeatherEffect(WeatherID.None);

        this.foregroundBlackBlockerSprite.color = Color.black;

        this.foregroundFadeSprite.DOColor(alphaWhite, 2f);
        yield return new WaitForSeconds(2.5f);

        this.LoadWinCinematicScene();
    }

    private void LoadWinCinematicScene()
    {
        // Loads the win cinematic by scene name.
        SceneLoader.LoadScene("WinGameCinematic");
    }

    private void StopBossMusic()
    {
        MusicManager.Instance.StopMusic(1f);
    }

    private void DoDestructionRumble()
    {
        // Starts a rumble only when a RumbleInfo is assigned.
        if (this.constantRumble)
        {
            RumbleManager.Instance.StartRumble(this.ControlledHero.transform.position, this.constantRumble);
        }
    }

    private void HideBoss()
    {
        Boss boss = this.Boss;
        // DestroyImmediately asks the boss to be removed at once rather than play out a death.
        boss.SendMsg(new Character.Messages.Die()
        {
            DestroyImmediately = true,
        });
    }

    /// <summary>
    /// Makes the foreground light flash. This will use bloom or an alpha flash depending on what's been configured.
    /// </summary>
    private void PerformForegroundWhiteFlash(float inDuration, float opaqueDuration, float outDuration, TweenCallback onFinishedCallback = null)
    {
        // The non-bloom path eases from clear to white over inDuration, holds for opaqueDuration,
        // then eases back to clear over outDuration. The optional callback fires when the fade
        // back ends.
        if (this.useBloomForWhiteFades)
        {
            CameraManager.Instance.PerformGenericWhiteBloomFlash(inDuration, opaqueDuration, outDuration, onFinishedCallback);
        }
        else
        {
            Color minColor = Color.clear;
            Color maxColor = Color.white;
            this.foregroundFadeSprite.color = minColor;

            Tweener fadeInTweener = this.foregroundFadeSprite.DOColor(maxColor, inDuration);
            fadeInTweener.SetEase(DG.Tweening.Ease.InCubic);
            fadeInTweener.onComplete = () =>
            {
                // After the fade up is complete, fade down
                this.foregroundFadeSprite.color = maxColor;
                var foregroundFadeTween = this.foregroundFadeSprite.DOColor(minColor, outDuration);
                foregroundFadeTween.SetEase(DG.Tweening.Ease.InCubic);
                foregroundFadeTween.SetDelay(opaqueDuration);

                foregroundFadeTween.onComplete += onFinishedCallback;
            };
        }
    }
}
