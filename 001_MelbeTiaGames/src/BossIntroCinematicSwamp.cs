/*
 * Plays a scripted twelve-second swamp boss introduction in which the hero walks in, the door
 * slams, the camera pans to the boss, four lights come on one by one while the room brightens, and
 * then a roar, a rumble and a name card follow. SetupCinematicTimeline registers each step as a
 * timed event on the BossCinematic base, and OnCinematicStarted and OnCinematicComplete bracket
 * it. When it completes, the boss's brain and the current room's AI are switched to engaged, which
 * starts the fight.
 */
using UnityEngine;
using DG.Tweening;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Sparklite.UI;
using DG.Tweening;

public class BossIntroCinematicSwamp : BossCinematic
{
    [Header("Boss Intro Cinematic Swamp")]
    [SerializeField][NotNull]
    Node walkNode;

    [SerializeField][NotNull]
    Door doorToShut;

    [SerializeField][NotNull]
    UIDialog bossIntroDialogPrefab;

    [SerializeField][NotNull]
    GameStringInfo bossIntroDialogNameText;

    [SerializeField][NotNull]
    GameStringInfo bossIntroDialogDescText;

    [SerializeField][NotNull]
    RumbleInfo bossRumble;

    [SerializeField][NotNull]
    SoundEffect bossRoar;

    [SerializeField][NotNull]
    MusicTrack bossMusic;

    [SerializeField][NotNull]
    OnOffSwitch firstLight;

    [SerializeField][NotNull]
    OnOffSwitch secondLight;

    [SerializeField][NotNull]
    OnOffSwitch thirdLight;

    [SerializeField][NotNull]
    OnOffSwitch fourthLight;

    [SerializeField][NotNull]
    Room bossRoom;

    /// <summary>
    /// Set only by ShowBossDialog, so it stays null until the 8.5 s event has fired.
    /// </summary>
    BossIntro bossIntroDialog;

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(12.0f);

        // Halts the slow walk begun in OnCinematicStarted by dropping the throttle to zero.
        this.AddCinematicEvent(0.75f, this.StopHeroWalking);

        // FaceTowardsBoss is registered again at 2.5 s because TurnToDoor at 1.4 s turns the hero
        // away in between.
        this.AddCinematicEvent(0.75f, this.FaceTowardsBoss);

        // Door shuts.
        this.AddCinematicEvent(1f, this.SlamDoor);

        // Hero look towards door.
        this.AddCinematicEvent(1.4f, this.TurnToDoor);

        // Hero looks towards boss.
        this.AddCinematicEvent(2.5f, this.FaceTowardsBoss);

        // Moves camera to boss.
        this.AddCinematicEvent(2.5f, this.MoveCameraToBoss);

        // Music for boss starts.
        this.AddCinematicEvent(2.5f, this.StartBossMusic);

        // Room spotlight lights up.
        this.AddCinematicEvent(3f, this.TurnOnFirstLight);
        this.AddCinematicEvent(4f, this.TurnOnSecondLight);

        // Boss intro starts/
        this.AddCinematicEvent(4f, this.StartBossIntro);

        this.AddCinematicEvent(5f, this.TurnOnThirdLight);
        this.AddCinematicEvent(6f, this.TurnOnFourthLight);

        this.AddCinematicEvent(8f, this.PlayBossRoar);
        this.AddCinematicEvent(8.25f, this.DoRumbleRumble);

        // Boss Intro Dialog.
        this.AddCinematicEvent(8.5f, this.ShowBossDialog);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        this.WalkHeroToWalkPoint();
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();
        // Hide is called on the field without a check, so this expects ShowBossDialog to have run
        // before the cinematic completes.
        this.bossIntroDialog.Hide();
        SetBossDisplayEnabled(true);
        // After the intro ends, the boss's brain is sent SetEngaged with Engaged true so that it
        // begins fighting.
        this.Boss.Brain.SendMsg(new BrainAIFighter.Messages.SetEngaged()
            {
                Engaged = true
            });

        // Acts on whatever room LevelManager reports as current, not on the serialized bossRoom
        // field.
        Singleton<LevelManager>.Instance.CurrentRoom.SetAIEngagement(true, false);
    }

    void TurnOnFirstLight()
    {
        this.firstLight.SendMsg(new OnOffSwitch.Messages.TurnOn());
        // Each light adds a quarter of room lightness, giving 0.25, 0.5, 0.75 and then full 1 with
        // the fourth.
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
        // Tells the Hero to start walking towards the walk node.
        Vector3 walkDirection = (this.walkNode.TopDownPosition - this.ControlledHero.Root.TopDownPosition).WorldSpaceVector;
        // Normalising keeps only the heading, so the walk speed comes from the 0.25 throttle below
        // and not from the distance to the node.
        this.ControlledHero.WantsTo.MoveDirection = walkDirection.normalized;
        this.ControlledHero.WantsTo.FaceDirection = this.ControlledHero.WantsTo.MoveDirection;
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
        // Tells the Hero to face up.
        Vector3 upDirection = (this.doorToShut.Root.TopDownPosition - this.ControlledHero.Root.TopDownPosition).WorldSpaceVector;
        // The hero-to-door vector is normalised into a facing direction, so its length does not
        // matter.
        this.ControlledHero.WantsTo.FaceDirection = upDirection.normalized;;
    }

    void PlayBossRoar()
    {
        Singleton<SoundManager>.Instance.PlaySound2D(this.bossRoar);
    }

    void DoRumbleRumble()
    {
        // The rumble is centred on the hero's world position, not the boss's.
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
        // Also keeps the camera above the boss. Boss intro cinematic focuses on head.
        Vector3 bossTargetingOffset = Vector3.up * 48f;
        // The 48-unit upward offset aims the camera at the boss's head, and OutQuint is a DOTween
        // ease that starts fast and slows into place.
        this.MoveCameraToPosition(this.Boss.transform.position + bossTargetingOffset, 1f, Ease.OutQuint);
    }

    void ShowBossDialog()
    {
        // The shown dialog is cast to BossIntro, so a prefab whose dialog is any other type throws
        // InvalidCastException here.
        this.bossIntroDialog = (BossIntro)this.bossIntroDialogPrefab.ShowOnCamera(
                    Singleton<CameraManager>.Instance.Camera);

        this.bossIntroDialog.SetBossText(this.bossIntroDialogNameText, this.bossIntroDialogDescText);
    }

}
