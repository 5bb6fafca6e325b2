/*
 * Plays a shorter Baron boss intro with one dialogue instead of two. The camera pans to the sky at
 * 1 second, and the town-destruction coroutine starts at 3 seconds without waiting on any speech.
 * The coroutine plays the destroy animation and starts the music, the bomb effect and the sky
 * town's fall. One second later it turns the Baron and starts its dialogue, whose finish ends the
 * cinematic and puts the camera back on the hero. OnCinematicComplete then shows the boss and
 * sends it StartIntro.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossIntroCinematicBaronQuick : BossCinematic
{
    [Header("Boss Intro Quick Cinematic Baron")]
    [SerializeField] private Transform skyCameraTarget;
    [SerializeField] DialogueNode baronDialog;
    [SerializeField] private FX skyTown;
    [SerializeField] private FX skyTownBombFX;
    [SerializeField] private Baron baronBoss;
    [SerializeField, NotNull] private MusicTrack bossMusic;


    Talker BaronTalker
    {
        get
        {
            return this.baronBoss.GetExpectedComponent<Talker>();
        }
    }

    #region Cinematic events
    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1f);
        this.AddCinematicEvent(1f, this.MoveCameraToSky);
        // Starts two seconds after the 3-second pan began, so the pan still has one second to run.
        this.AddCinematicEvent(3f, this.StartBlowUpSkyTownCoroutine);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();
        this.SetBossDisplayEnabled(true);
        this.StartBossIntro();
    }

    void MoveCameraToSky()
    {
        this.CameraMarker.transform.DOMove(this.skyCameraTarget.position, 3f);
    }

    void StartBlowUpSkyTownCoroutine()
    {
        this.StartCoroutine(this.BlowUpSkyTown());
    }

    IEnumerator BlowUpSkyTown()
    {
        this.baronBoss.PlayAnim(Baron.AnimID.IntroCineDestroyTown);
        yield return new WaitForSeconds(1f);
        this.StartBossMusic();
        this.skyTownBombFX.gameObject.SetActive(true);
        // A 300-second linear tween, so the sky town's slow fall outlasts the cinematic.
        this.skyTown.transform.DOLocalMove(new Vector3(64f, -150f, 0f), 300f).SetEase(Ease.Linear);
        this.skyTown.PlayAnim(BaronFightSkyTown.AnimID.IdleFireLoop);

        // The wait here is one second, against three in the longer Baron intro, so the dialogue
        // comes sooner.
        yield return new WaitForSeconds(1f);
        this.baronBoss.SendMsg(new Baron.Messages.PlayIntroCineTurnAround());
        this.SayFinalBaronDialog();
    }

    void SayFinalBaronDialog()
    {
        // Its finish callback is this class's only call to EndCinematic, since the timeline has no
        // fixed duration.
        this.BaronTalker.Speak(this.baronDialog, null, this.HandleBaronFinalDialogFinished);
    }

    void HandleBaronFinalDialogFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        Singleton<CameraManager>.Instance.RemoveAllFollowTargets();
        this.EndCinematic();
        Singleton<CameraManager>.Instance.SetFollowTarget(this.ControlledHero.CenterOfMassNode.transform, true);
    }

    IEnumerator KillSkyTownAfterDelay()
    {
        yield return new WaitForSeconds(2f);
        this.skyTown.Die(false);
    }

    void StartBossMusic()
    {
        Singleton<MusicManager>.Instance.PlayMusic(this.bossMusic);
    }

    void StartBossIntro()
    {
        this.Boss.SendMsg(new Boss.Messages.StartIntro());
    }
    
    #endregion 
}
