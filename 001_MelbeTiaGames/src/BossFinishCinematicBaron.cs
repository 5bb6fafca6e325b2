/*
 * Runs the Baron's end-of-battle cinematic. Timeline events knock the hero back to the nearest
 * landing node under a white flash, teleport the Baron to the middle, bring the companion
 * alongside, and open the first dialogue. After that, each dialogue's finished callback starts the
 * next coroutine. The last coroutine fades and flashes the screen, raises and explodes the tower,
 * swaps the hero into the final core room, and calls EndCinematic. OnCinematicComplete then
 * restarts the encounter boss and turns AI engagement on. originalDarkColor and rumble are the
 * state shared between these steps.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using MelbeTiaGames.Tools;

/// <summary>
/// Cinematic for the end of a boss battle in the Baron's Castle.
/// </summary>
public class BossFinishCinematicBaron : BossCinematic
{
    /// <summary>
    /// When true, PerformForegroundWhiteFlash hands the flash to CameraManager's bloom flash and
    /// foregroundFadeSprite is left alone.
    /// </summary>
    [Header("Boss Finish Cinematic Baron")]
    [SerializeField] private bool useBloomForWhiteFades = false;
    /// <summary>
    /// GetKnockbackLandPoint picks the entry nearest the hero. It needs at least one entry: with
    /// none, closestNode stays null when its position is read.
    /// </summary>
    [NotNull][SerializeField] private Node[] knockbackLandLocations;

    /// <summary>
    /// Speaks both Baron dialogue nodes, and its finished callbacks drive the rest of the sequence.
    /// </summary>
    [SerializeField]
    private Talker baronTalker;

    // This is the first part of the conversation with Baron, immediately after the teleport
    [NotNull][SerializeField]
    private DialogueNode baronDialogueAfterTeleport;

    // This is the second part of the conversation with Baron
    [NotNull][SerializeField]
    private DialogueNode baronDialogueInsertGem;

    /// <summary>
    /// Its starting colour, at alpha 0, becomes originalDarkColor, and every full-screen fade and
    /// flash tweens this sprite.
    /// </summary>
    [SerializeField]
    private SpriteRenderer fullscreenFadeSprite;

    /// <summary>
    /// Used only for the non-bloom white flash. PopToNewRoom moves it to the new room's entry point
    /// so the flash still covers the view.
    /// </summary>
    [SerializeField]
    private SpriteRenderer foregroundFadeSprite;

    // The room to be placed during the cinematic
    [NotNull][SerializeField]
    private Room finalCoreRoom;

    // The backdrop in the intermediate scene
    [SerializeField]
    private GameObject backdrop;

    // The background rock to be revealed during the cinematic
    [SerializeField]
    private GameObject[] backgroundRocks;

    // The floating platforms to be revealed during the cinematic
    [SerializeField]
    private GameObject[] floatingPlatforms;

    // The foreground rock to be revealed during the cinematic
    [SerializeField]
    private GameObject[] foregroundRocks;

    // Controller rumble used throughout the cinematic
    [SerializeField]
    private RumbleInfo constantRumble;

    // Sound for the boss destruction
    [SerializeField]
    private SoundEffect bossDestructionSFX;

    // Music to play during phase 2
    [SerializeField] private MusicTrack phase2Music;

    #region Private Variables

    /// <summary>
    /// Stopped and cleared in OnCinematicComplete if set.
    /// </summary>
    private Coroutine explosionSequenceCoroutine;

    /// <summary>
    /// The fade sprite's colour captured at start with alpha forced to 0. StartGemSequenceB copies
    /// it at alpha 1 as the dark fade colour.
    /// </summary>
    private Color originalDarkColor;

    /// <summary>
    /// The rumble running now. Each StartRumble result is destroyed through its GameObject before
    /// the next one is stored, because overwriting the field would lose the earlier source.
    /// </summary>
    private RumbleSource rumble;

    #endregion

    /// <summary>
    /// Event times are seconds from the start, so the dialogue opens at 2.25 s, which is 1.25 s
    /// after the companion starts moving. The cinematic ends when StartGemSequenceB calls
    /// EndCinematic.
    /// </summary>
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1.0f);
        this.AddCinematicEvent(0f, BlastToLandPoint);
        this.AddCinematicEvent(0.25f, TeleportToMiddle);
        this.AddCinematicEvent(1f, MoveCompanionToHero);
        this.AddCinematicEvent(1f + 1.25f, BeginBaronDialog);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();

        // Hides the fade sprite at start while keeping its RGB, so later fades to darkColor change
        // only alpha.
        this.originalDarkColor = this.fullscreenFadeSprite.color;
        this.originalDarkColor.a = 0f;
        this.fullscreenFadeSprite.color = originalDarkColor;

        // Move camera upwards
        this.MoveCameraToPosition(this.Boss.transform.position + new Vector3(0f, 48f, 0f), 0.5f);

        // Hack around the visual jump at the end of the fire intro
        (this.Boss as Baron).HACK_StopAllBaronCoroutines();

        // The music fades out over 1 s. phase2Music starts later in StartGemSequenceB.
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

        // Hands control back to gameplay: the boss display is hidden, the encounter's boss gets
        // StartIntro and an engaged brain, and the current room's AI engages.
        SetBossDisplayEnabled(false);

        // If PopToNewRoom has run, this object is parented under finalCoreRoom, so the parent
        // search starts from that room.
        var bossEncounter = this.GetComponentInParent<BaronFinalBossEncounter>();
        bossEncounter.Boss.SendMsg(new Boss.Messages.StartIntro());
        bossEncounter.Boss.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged()
        {
            Engaged = true,
        });
        LevelManager.Instance.CurrentRoom.SetAIEngagement(true, false);
    }

    private void BlastToLandPoint()
    {
        Hero hero = this.ControlledHero;

        // Knockback and flash start in the same event at 0 s. The flash rises in 0.1 s and fades
        // over 1 s.
        TopDown2DVector knockbackPoint = GetKnockbackLandPoint();
        hero.PerformFakeKnockbackToPosition(knockbackPoint);

        // Do the flash of light
        this.PerformForegroundWhiteFlash(0.1f, 0f, 1f);
    }
    
    /// <summary>
    /// Linear scan on squared distances. For a hero at (0,0) with nodes at (3,4) and (6,0), the
    /// squares are 25 and 36, so the first node wins. The strict comparison keeps the earlier node
    /// on a tie.
    /// </summary>
    private TopDown2DVector GetKnockbackLandPoint()
    {
        Hero hero = this.ControlledHero;
        (Node closestNode, float closestDistanceSqr) = (null, float.MaxValue);
        for (int i = 0; i < knockbackLandLocations.Length; i++)
        {
            Node destinationNode = this.knockbackLandLocations[i];
            float distSqr = (hero.Root.TopDownPosition - destinationNode.TopDownPosition).SqrMagnitude;
            if (distSqr < closestDistanceSqr)
            {
                closestDistanceSqr = distSqr;
                closestNode = destinationNode;
            }
        }

        return closestNode.TopDownPosition;
    }

    /// <summary>
    /// Does nothing when there is no companion. Otherwise it chooses whichever slot 16 units east
    /// or west of the hero is nearer. For example, a companion at hero+(10,0) is 36 from the east
    /// slot and 676 from the west, so it goes east.
    /// </summary>
    private void MoveCompanionToHero()
    {
        // For now, the companion just needs to catch up to the Hero
        if (this.ControlledCompanion != null)
        {
            TopDown2DVector companionPosition = this.ControlledCompanion.Root.TopDownPosition;
            TopDown2DVector heroPosition = this.ControlledHero.Root.TopDownPosition;

            TopDown2DVector rightOfHeroPosition = heroPosition + TopDown2DVector.East * 16f;
            TopDown2DVector leftOfHeroPosition = heroPosition + TopDown2DVector.West * 16f;

            float distSqrToRight = (rightOfHeroPosition - companionPosition).SqrMagnitude;
            float distSqrToLeft = (leftOfHeroPosition - companionPosition).SqrMagnitude;

            TopDown2DVector destinationPos = distSqrToRight < distSqrToLeft ? rightOfHeroPosition : leftOfHeroPosition;
            this.StartCoroutine(this.MoveCompanionToPosition(destinationPos));
        }
    }

    /// <summary>
    /// Timed walk. The direction is fixed at the start, throttle is full, and the wait is distance
    /// / MoveSpeed, so 48 units at speed 96 takes 0.5 s. The companion stops when the timer ends,
    /// whether or not it has arrived.
    /// </summary>
    private IEnumerator MoveCompanionToPosition(TopDown2DVector destination)
    {
        TopDown2DVector delta = destination - this.ControlledCompanion.Root.TopDownPosition;
        this.ControlledCompanion.WantsTo.MoveDirection = delta.GameSpaceXY.normalized;
        this.ControlledCompanion.WantsTo.MoveThrottle = 1f;
        var moveSpeed = this.ControlledCompanion.BipedController.ConfigBiped2d.MoveSpeed;
        var gameSpaceMovementMagnitude = delta.GameSpaceXY.magnitude;
        var timeToWalk = gameSpaceMovementMagnitude / moveSpeed;
        yield return new WaitForSeconds(timeToWalk);
        this.ControlledCompanion.WantsTo.MoveThrottle = 0f;
    }
    
    private void TeleportToMiddle()
    {
        (this.Boss as Baron).TeleportToMiddleForCine();
        // Pans the camera back to the cinematic's own position over 0.25 s.
        this.MoveCameraToPosition(this.transform.position, 0.25f);
    }

    private void BeginBaronDialog()
    {
        (this.Boss as Baron).PlayAnim(Character.AnimID.Idle);
        this.FaceTowardsBoss();

        // The finished callback continues the sequence, so nothing after this runs until the first
        // dialogue ends.
        this.baronTalker.Speak(this.baronDialogueAfterTeleport, null, this.HandleBaronDialogueFinishedTeleport, null);
    }

    private void HandleBaronDialogueFinishedTeleport(DialogueNode previousNode, DialogueNode nextNode)
    {
        // Runs in a coroutine so the timed animation steps can wait between frames.
        StartCoroutine(StartGemSequenceA());
    }

    private IEnumerator StartGemSequenceA()
    {
        Hero hero = this.ControlledHero;
        Baron baron = this.Boss as Baron;

        baron.PlayAnim(Baron.AnimID.TransStart);
        // The idle loop starts 1.14 s after TransStart, and the second dialogue then begins at
        // once.
        yield return new WaitForSeconds(1.14f);
        baron.PlayAnim(Baron.AnimID.TransIdleLoop);

        this.baronTalker.Speak(this.baronDialogueInsertGem, null, this.HandleBaronDialogueFinishedGem, null);
    }

    private void HandleBaronDialogueFinishedGem(DialogueNode previousNode, DialogueNode nextNode)
    {
        StartCoroutine(StartGemSequenceB());
    }

    private IEnumerator StartGemSequenceB()
    {
        Hero hero = this.ControlledHero;
        Baron baron = this.Boss as Baron;

        baron.PlayAnim(Baron.AnimID.TransInsertGem);
        // Phase 2 music starts 0.6 s after the gem-insert animation begins.
        yield return new WaitForSeconds(0.6f);

        // Start level music
        MusicManager.Instance.PlayMusic(this.phase2Music);

        SpriteRenderer baronSprite = baron.GetSpritesContainer().GetExpectedComponentInChildren<SpriteRenderer>(false);
        baronSprite.sortingLayerID = 93733961;

        yield return new WaitForSeconds(0.25f);

        // Fade to black
        Color darkColor = this.originalDarkColor;
        // darkColor is the starting colour at full opacity. The fade reaches it after 0.8 s,
        // followed by a further 0.5 s hold.
        darkColor.a = 1f;
        this.fullscreenFadeSprite.DOColor(darkColor, 0.8f);

        yield return new WaitForSeconds(0.8f);

        yield return new WaitForSeconds(0.5f);

        // Flash city
        int numFlashes = 3;
        // Three flashes, each 0.8 s long: 0.13 s toward black, a snap to white, then 0.13 s back
        // to darkColor and the rest of the 0.67 s wait. That makes 2.4 s in all.
        while (numFlashes > 0)
        {
            // Anim black and white
            baron.PlayAnim(Baron.AnimID.TransFlash);
            this.fullscreenFadeSprite.DOColor(Color.black, 0.13f);

            yield return new WaitForSeconds(0.13f);

            this.fullscreenFadeSprite.color = Color.white;
            this.fullscreenFadeSprite.DOColor(darkColor, 0.13f);

            yield return new WaitForSeconds(0.67f);

            numFlashes--;
        }

        // Fades to black in 0.5 s while the Baron fades away, holds until 2 s, then fades to white
        // in 0.33 s and waits 1 s.
        this.fullscreenFadeSprite.DOColor(Color.black, 0.5f);
        baron.PlayAnim(Baron.AnimID.TransFadeAway);
        yield return new WaitForSeconds(2f);
        this.fullscreenFadeSprite.DOColor(Color.white, 0.33f);

        yield return new WaitForSeconds(1f);

        // An instant white flash that fades over 2 s. The one-frame wait lets it start before the
        // tower and backdrop are activated underneath.
        this.PerformForegroundWhiteFlash(0f, 0f, 2f);

        yield return null;

        // Actor slot 1 holds the tower object. The backdrop is shown by activating its parent.
        GameObject bossFinalCoreTower = this.GetActor(1);
        bossFinalCoreTower.gameObject.SetActive(true);
        this.backdrop.transform.parent.gameObject.SetActive(true);

        // Start controller rumble
        this.rumble = RumbleManager.Instance.StartRumble(this.ControlledHero.transform.position, this.constantRumble);

        // Shake tower
        bossFinalCoreTower.transform.DOLocalMoveY(bossFinalCoreTower.transform.localPosition.y + 50f, 5f);
        // The tower rises 50 units over 5 s. The first rumble is destroyed at 4 s, and a new one
        // starts 2 s later.
        yield return new WaitForSeconds(4f);

        Destroy(this.rumble.gameObject);

        // Shake harder
        yield return new WaitForSeconds(2);
        this.rumble = RumbleManager.Instance.StartRumble(this.ControlledHero.transform.position, this.constantRumble);

        // Explode tower
        this.PerformForegroundWhiteFlash(1f, 1f, 2f);
        yield return new WaitForSeconds(1.5f);

        // Swap rooms
        this.PopToNewRoom();
        // The hero is healed to MaxHealth before phase 2.
        this.ControlledHero.HealthUser.Health.Heal(this.ControlledHero.HealthUser.Health.MaxHealth);

        // More controller rumble
        yield return new WaitForSeconds(1f);
        // The second rumble ends 1 s after the swap. Three seconds later the lightning weather
        // starts and the cinematic ends.
        Destroy(this.rumble.gameObject);

        yield return new WaitForSeconds(3f);

        ((GameLevelManager)LevelManager.Instance).Zone.PlayWeatherEffect(WeatherID.ThunderstormLightningOnly);

        this.EndCinematic();
    }

    /// <summary>
    /// Order matters. The room is enabled before the hero passes through the portal, and the camera
    /// snaps with zero duration to the destination entry point. The flash sprite then moves there,
    /// and EnterRoom updates the level state last.
    /// </summary>
    private void PopToNewRoom()
    {
        Hero hero = this.ControlledHero;

        // Swap room
        Room finalCoreRoom = this.finalCoreRoom;
        LevelManager.Instance.EnableRoom(finalCoreRoom);

        // Position hero at portal
        Portal portalToFinalRoom = this.gameObject.GetExpectedComponentInChildren<Portal>(true);
        portalToFinalRoom.PortUserToDestination(hero.BipedController);

        TopDown2DVector destinationPosition = portalToFinalRoom.DestinationPortal.EntrySnapPoint.TopDownPosition;

        // Move the cinematic node to the new room
        this.transform.SetParent(finalCoreRoom.transform);
        this.MoveCameraToPosition(destinationPosition.WorldSpaceVector, 0f);

        this.foregroundFadeSprite.transform.position = destinationPosition.WorldSpaceVector;

        // Update state
        GameLevelManager gameLevelManager = LevelManager.Instance as GameLevelManager;
        gameLevelManager.EnterRoom(finalCoreRoom, hero, null, false);
    }

    /// <summary>
    /// Makes the foreground light flash. This will use bloom or an alpha flash depending on what's been configured.
    /// </summary>
    private void PerformForegroundWhiteFlash(float inDuration, float opaqueDuration, float outDuration, TweenCallback onFinishedCallback = null)
    {
        // The non-bloom path starts clear and eases in to white over inDuration. Its completion
        // then starts the fade back to clear over outDuration after an opaqueDuration delay, and
        // the callback fires when that fade ends. For example, (1, 1, 2) is white at 1 s, starts
        // fading at 2 s and is clear at 4 s.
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
