/*
 * Runs the medical bay construction scene as a chain of callbacks. The end of the first dialogue
 * tree starts a coroutine that fades to black, plays the build sound, waits three seconds,
 * upgrades the town, fades back in and starts a second tree. When that tree finishes, the
 * turnaround trigger is enabled and EndCinematic is called, and the OnCinematicComplete override
 * awards the tutorial achievement.
 */
using System.Collections;
using UnityEngine;
using MelbeTiaGames.Tools;
using Com.LuisPedroFonseca.ProCamera2D;

public class BuildMedbayCinematic : CinematicManager 
{
    [Header("Build MedBay Cinematic")]
    [SerializeField][NotNull]
    Talker medTech;

    [SerializeField][NotNull]
    DialogueNode medTechNode;

    [SerializeField][NotNull]
    DialogueNode nodeAfterBuild;

    [SerializeField][NotNull]
    SoundEffect buildingSFX;

    [SerializeField][NotNull]
    GameObject turnaroundTrigger;

    [SerializeField][NotNull]
    UserAchievement completeTutorialAchievement;

    protected override void SetupCinematicTimeline()
    {
        this.SetDuration(-1f);

        this.AddCinematicEvent(0f, this.TurnToMedTech);
        this.AddCinematicEvent(0f, this.SpeakMedTech);
    }

    protected override void OnCinematicStarted()
    {
        base.OnCinematicStarted();
        // The hero first faces down, and the 0 s TurnToMedTech event then points it at the tech.
        this.ControlledHero.WantsTo.FaceDirection = Vector2.down;
    }

    protected override void OnCinematicComplete()
    {
        base.OnCinematicComplete();
        Player.Primary.User.Achievements.Award(this.completeTutorialAchievement);
    }

    void TurnToMedTech()
    {
        Vector3 directionToMedTech = (this.medTech.GetComponent<WorldObject>().Root.TopDownPosition - this.ControlledHero.Root.TopDownPosition).WorldSpaceVector;
        this.ControlledHero.WantsTo.FaceDirection = directionToMedTech.normalized;
    }

    void SpeakMedTech()
    {
        this.medTech.Speak(this.medTechNode, null, this.HandleFirstTreeCompleted);
    }

    void HandleFirstTreeCompleted(DialogueNode nodeSpoken, DialogueNode nextNode)
    {
        StartCoroutine(this.FadeAndConstructBuilding());
    }

    IEnumerator FadeAndConstructBuilding()
    {
        this.FadeToBlack();
        this.PlayBuildingSFX();
        // WaitForSeconds counts scaled game time, so the black screen lasts longer if the time
        // scale is lowered.
        yield return new WaitForSeconds(3f);

        this.UpdateTownAndFade();
        this.SpeakLastLines();
    }

    void SpeakLastLines()
    {
        this.medTech.Speak(this.nodeAfterBuild, null, this.HandleAllTalkingFinished);
    }

    void HandleAllTalkingFinished(DialogueNode nodeSpoken, DialogueNode nextNode)
    {
        this.turnaroundTrigger.SetActive(true);
        this.EndCinematic();
    }

    void FadeToBlack()
    {
        ProCamera2DTransitionsFX.Instance.TransitionExit();
    }

    void PlayBuildingSFX()
    {
        if (this.buildingSFX != null)
        {
            Singleton<SoundManager>.Instance.PlaySound2D(this.buildingSFX);
        }
    }

    /// <summary>
    /// The level manager is cast to TownLevelManager, so this throws InvalidCastException outside a
    /// town level, and the upgrade is applied while the screen is still black.
    /// </summary>
    void UpdateTownAndFade()
    {
        ((TownLevelManager)Singleton<LevelManager>.Instance).OnSparklitePaidToTown(TownUpgrade.ID.MedicalBay);

        ProCamera2DTransitionsFX.Instance.TransitionEnter();
    }

}
