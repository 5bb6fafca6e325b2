/*
 * Runs a widget merchant's quest in dialogue. The player brings a widget maker's kit, the merchant
 * takes it, and at a chosen point in the talk the player receives a widget bag. Progress is kept
 * in the save data's OldWidgetBagHawkProgression, which moves from NotTalkedTo to
 * TalkedToQuestPending and then to QuestComplete. The intro node for each talk is chosen from that
 * value and from a flag that holds only for this instance's lifetime. The bag is given when the
 * root dialogue closes on dialogueToGiveBagAfter.
 */
using MelbeTiaGames.StateMachine;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

public class WidgetMerchantTalkInteractable : TalkInteractable
{
    [Header("Widget Merchant Talk Interactable")]
    [SerializeField]
    [Tooltip("")]
    private Gear widgetMakersKitGear;

    [SerializeField]
    [Tooltip("")]
    private Gear widgetBag;

    [SerializeField]
    [Tooltip("")]
    private Trigger roomEntryShoutTiggerAction;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode shoutDialogueKeyItem;

    [SerializeField]
    [Tooltip("The Shout Speech to play before the quest is turned in.")]
    private SpeechDialogueNode shoutDialogueBeforeQuest;

    [SerializeField]
    [Tooltip("The Shout Speech to play after the quest is turned in.")]
    private SpeechDialogueNode shoutDialogueAfterQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueBeforeQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueDuringQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueQuestTurnIn;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueQuestTurnInRepeat;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueAfterQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode dialogueToGiveBagAfter;

    /// <summary>
    /// This flag is not saved. Once set, it stays true for this component's lifetime and makes
    /// later talks use the repeat turn-in node instead of the after-quest one.
    /// </summary>
    private bool wasQuestTurnedInThisVisit = false;

    #region Interactable Overrides
    /// <summary>
    /// Always false, so the base class never treats the root dialogue as finished.
    /// </summary>
    protected override bool IsRootDialogueComplete
    {
        get
        {
            return false;
        }
    }
    #endregion

    public void TriggerActionEnteredRoom()
    {
        this.roomEntryShoutTiggerAction.gameObject.SetActive (false);

        // No shout plays while the quest is pending, that is, between first talking and turning
        // in. The >= comparison depends on the enum order placing later stages after
        // QuestComplete.
        if (ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.OldWidgetBagHawkProgression == SaveGameData.NPCProgression.OldWidgetBagHawk.NotTalkedTo)
        {
            this.Talker.Speak(this.shoutDialogueBeforeQuest, null, null, null, 3f);
        }
        else if (ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.OldWidgetBagHawkProgression >= SaveGameData.NPCProgression.OldWidgetBagHawk.QuestComplete)
        {
            this.Talker.Speak(this.shoutDialogueAfterQuest, null, null, null, 3f);
        }
    }

    /// <summary>
    /// No trigger is deactivated here, so every call speaks again.
    /// </summary>
    public void TriggerActionNearKeyItem()
    {
        this.Talker.Speak(this.shoutDialogueKeyItem, null, null, null, 3f);
    }

    protected override void OnEnterUseInteractable()
    {
        // Read once, so the switch works on the value as it was when the talk began, even though
        // the cases below overwrite it.
        SaveGameData.NPCProgression.OldWidgetBagHawk widgetMerchantProgression = ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.OldWidgetBagHawkProgression;

        switch (widgetMerchantProgression)
        {
            case SaveGameData.NPCProgression.OldWidgetBagHawk.NotTalkedTo:
                // First time talking to Widget Merchant.
                ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.OldWidgetBagHawkProgression = SaveGameData.NPCProgression.OldWidgetBagHawk.TalkedToQuestPending;

                SpeechDialogueNode initialNode = this.introDialogueBeforeQuest;
                SetNextTextNode(initialNode);
                break;
            case SaveGameData.NPCProgression.OldWidgetBagHawk.TalkedToQuestPending:

                // Player  already has quest item.
                if (this.DoesUserHaveQuestBag())
                {
                    // The flag is set, the kit is removed and the quest is marked complete before
                    // the turn-in node is set. The next talk then falls into the default case with
                    // the flag set.
                    this.wasQuestTurnedInThisVisit = true;
                    this.TakeWidgetMakersKit();
                    ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.OldWidgetBagHawkProgression = SaveGameData.NPCProgression.OldWidgetBagHawk.QuestComplete;
                    SetNextTextNode(this.introDialogueQuestTurnIn);
                }
                else
                {
                    SetNextTextNode(this.introDialogueDuringQuest);
                }
                break;
            default:
                // Coming back to widget merchant again.
                if (this.wasQuestTurnedInThisVisit)
                {
                    SetNextTextNode(this.introDialogueQuestTurnInRepeat);
                }
                else
                {
                    SetNextTextNode(this.introDialogueAfterQuest);
                }
                break;
        }

        // The next node is set in every branch before the base call starts the talk.
        base.OnEnterUseInteractable();
    }

    protected override void HandleRootDialogueClosed(DialogueNode rootNode, DialogueNode lastSpokenNode)
    {
        // Check if the Widget Merchant should immediately get widget bag after this dialog.
        if (lastSpokenNode == this.dialogueToGiveBagAfter)
        {
            this.GiveWidgetBag();
        }

        // The bag is added before the base class handles the close.
        base.HandleRootDialogueClosed(rootNode, lastSpokenNode);
    }

    private bool DoesUserHaveQuestBag()
    {
        // Contains uses the list's default equality for Gear to look for the kit among the user's
        // gear.
        List<Gear> userGear = new List<Gear>(this.CurrentUser.GetComponent<InventoryUser>().Inventory.Gear);
        return userGear.Contains(this.widgetMakersKitGear);
    }

    private void TakeWidgetMakersKit()
    {
        this.CurrentUser.GetComponent<InventoryUser>().Inventory.RemoveGear(this.widgetMakersKitGear);
    }

    private void GiveWidgetBag()
    {
        // The bag is added as an invention already at Prototyped progress.
        this.CurrentUser.GetComponent<InventoryUser>().Inventory.AddInvention(this.widgetBag, Invention.Progress.Prototyped);
    }
}
