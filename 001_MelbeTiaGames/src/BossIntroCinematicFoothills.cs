/*
 * Plays the first Foothills boss intro. The hero walks toward walkNode at quarter throttle, stops,
 * faces the boss, and the companion's first dialogue begins. From there each step is chained by
 * callbacks and coroutines rather than by the timeline: the door slams, four lights come on in
 * turn as the room brightens in quarter steps, and a second companion line runs. Then the boss
 * eats the companion, roars, and the boss name card appears. EatCompanion ends with EndCinematic,
 * and OnCinematicComplete hides the card and shows the boss.
 */
using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using System;
using System.Collections;
using UnityEngine;

public class BossIntroCinematicFoothills : BossCinematic
{
    [Header("Boss Intro Cinematic Foothills")]
    [SerializeField, NotNull] private Node walkNode;
    [SerializeField, NotNull] private Door doorToShut;

    [SerializeField, NotNull] private DialogueNode companionDialogA;
    [SerializeField, NotNull] private DialogueNode companionDialogB;
    [SerializeField, NotNull] private DialogueNode companionScreamDialog;

    [SerializeField, NotNull] private UIDialog bossIntroDialogPrefab;
    [SerializeField, NotNull] private GameStringInfo bossIntroDialogNameText;
    [SerializeField, NotNull] private GameStringInfo bossIntroDialogDescText;
    [SerializeField, NotNull] private RumbleInfo bossRumble;
    [SerializeField, NotNull] private SoundEffect bossRoar;
    [SerializeField, NotNull] private MusicTrack bossMusic;

    [SerializeField, NotNull] private OnOffSwitch firstLight;
    [SerializeField, NotNull] private OnOffSwitch secondLight;
    [SerializeField, NotNull] private OnOffSwitch thirdLight;
    [SerializeField, NotNull] private OnOffSwitch fourthLight;
    [SerializeField, NotNull] private Room bossRoom;

    /// <summary>
    /// Set only in ShowBossDialog, late in EatCompanion; OnCinematicComplete calls Hide on it, so
    /// the card must be shown before the cinematic completes.
    /// </summary>
    BossIntro bossIntroDialog;


    Companion CompanionActor
    {
        get
        {
            // Looked up on each access from actor 1; once EatCompanion destroys that actor,
            // neither this property nor CompanionTalker may be read again.
            return GetActor(1).GetExpectedComponent<Companion>();
        }
    }

    Talker CompanionTalker
    {
        get
        {
            return this.GetActor(1).GetExpectedComponent<Talker>();
        }
    }

    #region Cinematic events
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1f);

        // Mae it look like the player notices the robot
        this.AddCinematicEvent(0.75f, this.StopHeroWalking);
        this.AddCinematicEvent(0.75f, this.FaceTowardsBoss);
        // Walking begins in OnCinematicStarted, so the hero walks for 0.75 seconds before stopping
        // and facing the boss.
        this.AddCinematicEvent(1f, this.BeginCompanionDialogueA);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        this.WalkHeroToWalkPoint();
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();
        this.bossIntroDialog.Hide();
        this.SetBossDisplayEnabled(true);
    }

    void BeginCompanionDialogueA()
    {
        this.CompanionTalker.Speak(this.companionDialogA, null, this.HandleCompanionAFinished);
    }

    void HandleCompanionAFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.StartCoroutine(this.HandleTimelineAfterRobot());
    }

    /// <summary>
    /// In seconds from the slam: face the door at 0.4; face the boss, move the camera, start the
    /// music and the first light at 1.5; second dialogue and boss intro at 2.0; second light at
    /// 2.5; third at 3.5; fourth at 4.5.
    /// </summary>
    IEnumerator HandleTimelineAfterRobot()
    {
        this.SlamDoor();
        yield return new WaitForSeconds(0.4f);
        this.TurnToDoor();
        yield return new WaitForSeconds(1.1f);
        this.FaceTowardsBoss();

        this.MoveCameraToBoss();
        this.StartBossMusic();
        this.TurnOnFirstLight();
        yield return new WaitForSeconds(0.5f);

        this.BeginCompanionDialogueB();
        this.StartBossIntro();
        yield return new WaitForSeconds(0.5f);

        this.TurnOnSecondLight();
        yield return new WaitForSeconds(1f);

        this.TurnOnThirdLight();
        yield return new WaitForSeconds(1f);

        this.TurnOnFourthLight();
    }

    void TurnOnFirstLight()
    {
        this.firstLight.SendMsg(new OnOffSwitch.Messages.TurnOn());
        // Lightness steps through 0.25, 0.5, 0.75 and 1 across the four lights, so the room
        // reaches full brightness with the fourth.
        this.bossRoom.SetLightness(0.25f);
    }

    void TurnOnSecondLight()
    {
        this.secondLight.SendMsg(new OnOffSwitch.Messages.TurnOn());
        this.bossRoom.SetLightness(0.5f);
    }

    void TurnOnThirdLight()
    {
        this.thirdLight.SendMsg(new OnOffSwitch.Messages.TurnOn());
        this.bossRoom.SetLightness(0.75f);
    }

    void TurnOnFourthLight()
    {
        this.fourthLight.SendMsg(new OnOffSwitch.Messages.TurnOn());
        this.bossRoom.SetLightness(1f);
    }

    void WalkHeroToWalkPoint()
    {
        var direction = this.walkNode.TopDownPosition - this.ControlledHero.Root.TopDownPosition;
        this.ControlledHero.WantsTo.MoveDirection = direction.WorldSpaceVector.normalized;
        this.ControlledHero.WantsTo.FaceDirection = this.ControlledHero.WantsTo.MoveDirection;
        // The direction is computed once at the start, so the hero keeps heading that way at 0.25
        // throttle until StopHeroWalking zeroes it.
        this.ControlledHero.WantsTo.MoveThrottle = 0.25f;
    }

    void StopHeroWalking()
    {
        this.ControlledHero.WantsTo.MoveThrottle = 0f;
    }

    void SlamDoor()
    {
        this.doorToShut.SendMsg(new Door.Messages.Close());
    }

    void TurnToDoor()
    {
        var direction = this.doorToShut.Root.TopDownPosition - this.ControlledHero.Root.TopDownPosition;
        this.ControlledHero.WantsTo.FaceDirection = direction.WorldSpaceVector.normalized;
    }

    void PlayBossRoar()
    {
        Singleton<SoundManager>.Instance.PlaySound2D(this.bossRoar);
    }

    void DoRumbleRumble()
    {
        Singleton<RumbleManager>.Instance.StartRumble(this.ControlledHero.transform.position, this.bossRumble);
    }

    void StartBossMusic()
    {
        Singleton<MusicManager>.Instance.PlayMusic(this.bossMusic);
    }

    void StartBossIntro()
    {
        this.Boss.SendMsg(new Boss.Messages.StartIntro());
    }

    void MoveCameraToBoss()
    {
        var desiredOffset = Vector3.up * 24f;
        // The camera settles 24 units above the boss over one second.
        this.MoveCameraToPosition(this.Boss.transform.position + desiredOffset, 1f, Ease.OutQuint);
    }

    void ShowBossDialog()
    {
        this.bossIntroDialog = (BossIntro)this.bossIntroDialogPrefab.ShowOnCamera(Singleton<CameraManager>.Instance.Camera);
        this.bossIntroDialog.SetBossText(this.bossIntroDialogNameText, this.bossIntroDialogDescText);
    }

    void BeginCompanionDialogueB()
    {
        // The finish callback starts EatCompanion, so the eating sequence waits on this dialogue
        // rather than on a fixed time.
        this.CompanionTalker.Speak(this.companionDialogB, null, this.HandleCompanionNodesFinished, null, 2.5f);
    }

    void HandleCompanionNodesFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.StartCoroutine(this.EatCompanion());
    }

    IEnumerator EatCompanion()
    {
        // The boss here must be a BoreTitan, or the cast throws.
        BoreTitan boreTitan = (BoreTitan)this.Boss;

        // Companion screams right before being eaten
        this.CompanionTalker.Speak(this.companionScreamDialog);

        // Start special attack (felt right)
        var performSpecial = new Fighter.Messages.PerformAttack();
        // The same message object is reused later with Melee1 for the second animation.
        performSpecial.AttackType = Fighter.AttackType.Special3;
        boreTitan.SendMsg(performSpecial);

        // Wait for animation to start (need its not modified in prefab because of what this code expects)
        yield return null;

        // Keep the vacuum from pulling in the player
        Controller2DAttractor vacuum = boreTitan.GetComponentInChildren<Controller2DAttractor>(true);
        // From here the hero stays ignored by the vacuum for about 7 seconds, until
        // RemoveIgnoredObject just before the cinematic ends.
        vacuum.AddIgnoredObject(this.ControlledHero.BipedController);

        // Wait for teeth to close
        yield return new WaitForSeconds(1f);

        // Hide actor
        this.CompanionTalker.StopSpeaking();
        // The sprites are hidden first, so the companion vanishes as the teeth close, a second
        // before its object is destroyed.
        this.CompanionActor.GetSpritesContainer().SetActive(false);

        // Wait for animation to finish
        yield return new WaitForSeconds(1f);

        // Kill actor
        UnityEngine.Object.Destroy(this.CompanionActor.gameObject);

        // Play another special animation (felt right)
        performSpecial.AttackType = Fighter.AttackType.Melee1;
        // Sent two seconds after the companion disappears, once the eating animation has had its
        // wait.
        boreTitan.SendMsg(performSpecial);
        yield return new WaitForSeconds(1f);

        // Play roar
        this.PlayBossRoar();

        yield return new WaitForSeconds(0.25f);
        this.DoRumbleRumble();
        // The rumble and the slow-idle change land 0.25 seconds after the roar, and the name card
        // follows 0.25 seconds later.
        boreTitan.BoreTitanAnchor.SendMsg(new BoreTitanAnchor.Messages.SetSlowIdle() { IsSlowIdling = false });

        yield return new WaitForSeconds(0.25f);

        this.ShowBossDialog();

        // The card stays up 3.5 seconds before EndCinematic runs and OnCinematicComplete hides it.
        yield return new WaitForSeconds(3.5f);

        // Let the vacuum affect the player again
        vacuum.RemoveIgnoredObject(this.ControlledHero.BipedController);

        // End the cinematic!
        this.EndCinematic();
    }

    #endregion 
}
