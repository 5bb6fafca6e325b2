/*
 * Plays a shorter Foothills boss intro without the companion or the lights. The hero walks toward
 * walkNode, and at 0.75 seconds stops and faces the boss. At 1 second a coroutine slams the door,
 * faces the boss, moves the camera, starts the music and runs the roar sequence. The roar sequence
 * plays two BoreTitan attack animations while the hero is shielded from its vacuum, roars with a
 * rumble, shows the name card and calls EndCinematic. OnCinematicComplete hides the card stored in
 * bossIntroDialog and shows the boss.
 */
using DG.Tweening;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using System.Collections;
using UnityEngine;

public class BossIntroCinematicFoothillsQuick : BossCinematic
{
    [Header("Quick Boss Intro Cinematic Foothills")]
    [SerializeField, NotNull] private Node walkNode;
    [SerializeField, NotNull] private Door doorToShut;

    [SerializeField, NotNull] private UIDialog bossIntroDialogPrefab;
    [SerializeField, NotNull] private GameStringInfo bossIntroDialogNameText;
    [SerializeField, NotNull] private GameStringInfo bossIntroDialogDescText;
    [SerializeField, NotNull] private RumbleInfo bossRumble;
    [SerializeField, NotNull] private SoundEffect bossRoar;
    [SerializeField, NotNull] private MusicTrack bossMusic;
    [SerializeField, NotNull] private Room bossRoom;

    /// <summary>
    /// Assigned in ShowBossDialog two seconds before EndCinematic, then hidden in
    /// OnCinematicComplete.
    /// </summary>
    BossIntro bossIntroDialog;

    #region Cinematic events
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1f);
        this.AddCinematicEvent(0.75f, this.StopHeroWalking);
        this.AddCinematicEvent(0.75f, this.FaceTowardsBoss);
        // Walking began in OnCinematicStarted, so the hero has stopped a quarter second before
        // this coroutine starts.
        this.AddCinematicEvent(1f, this.BeginTimelineAfterRobot);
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

    void BeginTimelineAfterRobot()
    {
        this.StartCoroutine(this.HandleTimelineAfterRobot());
    }

    IEnumerator HandleTimelineAfterRobot()
    {
        this.SlamDoor();
        // Half a second after the slam the hero faces the boss, with no turn toward the door in
        // between.
        yield return new WaitForSeconds(0.5f);
        this.FaceTowardsBoss();

        this.MoveCameraToBoss();
        this.StartBossMusic();

        yield return new WaitForSeconds(0.5f);

        // Yielding the nested enumerator runs DoRoarSequence to completion inside this coroutine,
        // so its EndCinematic comes at the very end.
        yield return this.DoRoarSequence();
    }

    void WalkHeroToWalkPoint()
    {
        var direction = this.walkNode.TopDownPosition - this.ControlledHero.Root.TopDownPosition;
        this.ControlledHero.WantsTo.MoveDirection = direction.WorldSpaceVector.normalized;
        // The facing is copied from the move direction, so the hero looks where it walks.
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
        this.MoveCameraToPosition(this.Boss.transform.position + desiredOffset, 1f, Ease.OutQuint);
    }

    void ShowBossDialog()
    {
        this.bossIntroDialog = (BossIntro)this.bossIntroDialogPrefab.ShowOnCamera(Singleton<CameraManager>.Instance.Camera);
        this.bossIntroDialog.SetBossText(this.bossIntroDialogNameText, this.bossIntroDialogDescText);
    }

    IEnumerator DoRoarSequence()
    {
        // The boss here must be a BoreTitan, or the cast throws.
        BoreTitan boreTitan = (BoreTitan)this.Boss;

        // Play a special animation (felt right)
        var performSpecial = new Fighter.Messages.PerformAttack();
        performSpecial.AttackType = Fighter.AttackType.Special3;
        boreTitan.SendMsg(performSpecial);

        // Wait for anim to start (need its not modified in prefab because of what this code expects)
        yield return null;

        // Keep the vacuum from pulling in the player
        Controller2DAttractor vacuum = boreTitan.GetComponentInChildren<Controller2DAttractor>(true);
        // The hero stays ignored by the vacuum for about 5.5 seconds: 2 + 1 + 0.25 + 0.25 + 2.
        vacuum.AddIgnoredObject(this.ControlledHero.BipedController);

        yield return new WaitForSeconds(2f);

        // Play another special animation (felt right)
        performSpecial.AttackType = Fighter.AttackType.Melee1;
        // The same message object is reused, switched to Melee1, two seconds after the first
        // animation.
        boreTitan.SendMsg(performSpecial);
        yield return new WaitForSeconds(1f);

        // Play roar
        this.PlayBossRoar();

        yield return new WaitForSeconds(0.25f);
        this.DoRumbleRumble();
        boreTitan.BoreTitanAnchor.SendMsg(new BoreTitanAnchor.Messages.SetSlowIdle() { IsSlowIdling = false });

        yield return new WaitForSeconds(0.25f);

        // Measured from the start of the roar sequence: roar at 3, rumble at 3.25, card at 3.5,
        // end at 5.5 seconds.
        this.ShowBossDialog();

        yield return new WaitForSeconds(2f);

        // Let the vacuum affect the player again
        vacuum.RemoveIgnoredObject(this.ControlledHero.BipedController);

        // End the cinematic!
        this.EndCinematic();
    }
    #endregion 
}
