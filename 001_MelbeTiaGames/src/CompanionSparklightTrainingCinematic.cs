/*
 * Repeats a companion tip until the player lights any of three lanterns. The coroutine polls the
 * switches each frame and, every 30 seconds, has player 0's companion say the sparklight line for
 * 4 seconds.
 */
using System.Collections;
using MelbeTiaGames;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.Events;

public class CompanionSparklightTrainingCinematic : CinematicManager
{
    [Header("Sparklight Tutorial")]
    [NotNull]
    [SerializeField]
    private DialogueNode sparklightShoutNode;

    [NotNull]
    [SerializeField]
    private OnOffSwitch lanternA;
    
    [NotNull]
    [SerializeField]
    private OnOffSwitch lanternB;

    [NotNull]
    [SerializeField]
    private OnOffSwitch lanternC;
    
    public void WaitForTipIfNeeded()
    {
        this.StartCoroutine(this.ShoutTipDuringSparklightTraining());
    }

    private IEnumerator ShoutTipDuringSparklightTraining()
    {
        float elapsedSeconds = 0f;
        // Evaluated before the loop, so if a lantern is already on, the coroutine ends at once. It
        // is re-read at the bottom of the loop after each frame.
        bool noLanternsTurnedOn = !this.lanternA.IsOn && !this.lanternB.IsOn && !this.lanternC.IsOn;
        while(noLanternsTurnedOn)
        {
            if(elapsedSeconds > 30f)
            {
                Hero player = Player.FromIndex(0).PlayerObject.GetComponent<Hero>();
                player.Companion.Talk(this.sparklightShoutNode, 4f);
                
                elapsedSeconds = 0f;
            }

            elapsedSeconds += Time.deltaTime;
            noLanternsTurnedOn = !this.lanternA.IsOn && !this.lanternB.IsOn && !this.lanternC.IsOn;
            yield return null;
        }
    }
}
