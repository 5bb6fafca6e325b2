/*
 * Repeats a companion tip while a step switch is off. Once started, the coroutine polls the switch
 * each frame and, every 45 seconds, has the player's companion say the training tip for 10
 * seconds.
 */
using System.Collections;
using MelbeTiaGames;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Events;

public class CompanionMuckvacTrainingCinematic : CinematicManager
{
    [Header("Muckvac Tutorial")]
    [NotNull]
    [SerializeField]
    private DialogueNode muckvacTrainingTip;

    [NotNull]
    [SerializeField]
    private OnOffSwitch stepSwitch;
    
    public void WaitForTipIfNeeded()
    {
        this.StartCoroutine(this.ShoutTipDuringSparkliteTraining());
    }

    private IEnumerator ShoutTipDuringSparkliteTraining()
    {
        float elapsedSeconds = 0f;
        while(!stepSwitch.IsOn)
        {
            if(elapsedSeconds > 45f)
            {
                // Looks up the companion through player 0 each time rather than using
                // ControlledCompanion, so it does not depend on the cinematic having started.
                Hero player = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
                player.Companion.Talk(this.muckvacTrainingTip, 10f);
                
                elapsedSeconds = 0f;
            }

            elapsedSeconds += Time.deltaTime;
            yield return null;
        }
    }
}
