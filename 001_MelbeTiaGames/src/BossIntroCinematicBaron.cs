/*
 * Plays the Baron boss intro as an open-ended cinematic that ends only when its closing dialogue
 * finishes. Two timed events pan the camera to the sky and start the first dialogue. That
 * dialogue's finish callback launches a coroutine that plays the town-destruction animation,
 * starts the music and the sky town's fall, and then starts the closing dialogue. The closing
 * dialogue's callback ends the cinematic and hands the camera back to the hero, and
 * OnCinematicComplete shows the boss and sends it StartIntro.
 */
using DG.Tweening;
using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossIntroCinematicBaron : BossCinematic
{
    [Header("Boss Intro Cinematic Baron")]
    [SerializeField] private Transform skyCameraTarget;
    [SerializeField] DialogueNode baronDialog;
    [SerializeField] DialogueNode baronEndDialog;
    [SerializeField] private FX skyTown;
    [SerializeField] private FX skyTownBombFX;
    [SerializeField] private Baron baronBoss;
    [SerializeField, NotNull] private MusicTrack bossMusic;


    /// <summary>
    /// Looked up from the Baron on each access rather than cached.
    /// </summary>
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
        // With a duration of -1, the end comes from the EndCinematic call in
        // HandleBaronFinalDialogFinished.
        this.SetDuration(-1f);
        this.AddCinematicEvent(2f, this.MoveCameraToSky);
        this.AddCinematicEvent(3f, this.BeginBaronDialog);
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
        // The pan lasts 3 seconds, so it is still moving when the dialogue starts at the 3-second
        // mark.
        this.CameraMarker.transform.DOMove(this.skyCameraTarget.position, 3f);
    }

    void BeginBaronDialog()
    {
        this.BaronTalker.Speak(this.baronDialog, null, this.HandleBaronNodesFinished);
    }

    void HandleBaronNodesFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        this.StartCoroutine(this.BlowUpSkyTown());
    }

    IEnumerator BlowUpSkyTown()
    {
        this.baronBoss.PlayAnim(Baron.AnimID.IntroCineDestroyTown);
        yield return new WaitForSeconds(1f);
        this.StartBossMusic();
        this.skyTownBombFX.gameObject.SetActive(true);
        // The tween runs 300 seconds with a linear ease, so the sky town keeps drifting down long
        // after the cinematic ends.
        this.skyTown.transform.DOLocalMove(new Vector3(64f, -150f, 0f), 300f).SetEase(Ease.Linear);
        this.skyTown.PlayAnim(BaronFightSkyTown.AnimID.IdleFireLoop);

        yield return new WaitForSeconds(3f);
        // Three seconds after the fire loop starts, the Baron turns around and speaks the closing
        // dialogue.
        this.baronBoss.SendMsg(new Baron.Messages.PlayIntroCineTurnAround());
        this.SayFinalBaronDialog();
    }

    void SayFinalBaronDialog()
    {
        this.BaronTalker.Speak(this.baronEndDialog, null, this.HandleBaronFinalDialogFinished);
    }

    void HandleBaronFinalDialogFinished(DialogueNode previousNode, DialogueNode nextNode)
    {
        // Follow targets are cleared before EndCinematic, and the hero's center of mass is set
        // after it, so the camera ends up following only the hero.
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
