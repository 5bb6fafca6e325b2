/*
 * Plays a radio dialogue the first time a hero enters the attached trigger, records in the save
 * game that it was heard, and fires a configurable event when the emote ends. The hero's
 * GameObject is kept so that ShowWorldMap can later open the in-game menu on the world map for
 * that hero's player.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.SaveGame;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// RadioMoment base class
/// </summary>
[RequireComponent(typeof(Trigger))]
public class RadioMoment : RBMonoBehaviour
{
    [SerializeField]
    [Tooltip("SaveGameKey for the radio moment, used to flag it seen.")]
    private SaveGameKey saveGameKey;

    [SerializeField, Tooltip("The dialogue node to speak when the trigger is entered")]
    private SpeechDialogueNode nodeToSpeak;

    [SerializeField, Tooltip("Callback to execute after closing the radio moment.")]
    private UnityEvent onComplete;

    GameObject user;

    public void HandleTriggerEnter(Collider2D collider)
    {
        // Only do anything if we haven't already flagged that this is seen

        SaveGameData data = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;

        // The seen flag is set as soon as the emote is queued, so later entries in this save skip
        // it even if the emote never finished. The collider's master object must carry a Hero.
        if (!data.GenericProgression.GetBool(this.saveGameKey, false))
        {
            Hero hero = collider.GetMasterGameObject().GetComponent<Hero>();
            this.user = hero.gameObject;
            hero.WantsToHero.EnqueueRadioEmote(this.nodeToSpeak, this.HandleEmoteComplete);

            // Done showing it, so flag save game seen
            data.GenericProgression.SetBool(this.saveGameKey, true);
        }
    }

    /// <summary>
    /// Reads user, so it has to run after HandleTriggerEnter has queued the emote in this session.
    /// </summary>
    public void ShowWorldMap()
    {
        InGameMenu menu = (InGameMenu)Singleton<ApplicationManager>.Instance.InGameMenuPrefab.ShowOnCamera(
            ProCamera2D.Instance.GameCamera,
            Player.FromGameObject(this.user.gameObject),
            null);
        menu.ShowPage(InGameMenu.PageIndex.WorldMap);
        menu.RevealWorldMap();
    }

    private void HandleEmoteComplete()
    {
        this.onComplete.Invoke();
    }
}
