/*
 * Talk interactable for an NPC tied to one town upgrade. It picks the intro dialogue from the
 * NPC's saved progression and from whether that upgrade is unlocked. On each talk it advances the
 * saved progression through NotTalkedTo, TalkedToButNotPurchased and BuildingPurchased. Room-entry
 * and key-area trigger callbacks play a shout line, and each one deactivates its trigger's object
 * first. Each of the four supported TownUpgrade IDs maps to its own progression field in the save
 * data. Any other ID throws MissingFieldException.
 */
using UnityEngine;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.StateMachine;
using Rewired;

public class UpgradeableBuildingNPCTalkInteractable : TalkInteractable
{
    private enum NPC
    {
        Hawk,
        Rizzle,
        Barkeep
    }

    [Header("Upgradeable Building NPC Talk Interactable")]

    [SerializeField]
    private TownUpgrade.ID upgradeIDForNPC;

    [SerializeField]
    [Tooltip("")]
    private Trigger roomEntryShoutTiggerAction;

    [SerializeField]
    [Tooltip("")]
    private Trigger keyAreaShoutTiggerAction;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode shoutDialogueBeforeQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode shoutDialogueAfterQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode shoutKeyAreaDialogue;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueBeforeQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueDuringQuest;

    [SerializeField]
    [Tooltip("")]
    private SpeechDialogueNode introDialogueAfterQuest;

    [SerializeField]
    [Tooltip("JD: in patch press-version I added a speech to Rizzle. Didn't want to break anything so I added a field that overrides the intro node, which is of the wrong type")]
    private DialogueNode overrideIntroDialogeNodeAfterQuest;

    #region Interactable Overrides
    /// <summary>
    /// Always false, so the base class never treats the root dialogue as finished for this NPC.
    /// </summary>
    protected override bool IsRootDialogueComplete
    {
        get
        {
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Read from the save data on each access, so a purchase made elsewhere shows up on the next
    /// check.
    /// </summary>
    private bool IsNPCTownUpgradeUnlocked
    {
        get
        {
            return ApplicationManager.Instance.CurrentSaveGameData.IsTownUpgradeUnlocked(this.upgradeIDForNPC);
        }
    }

    /// <summary>
    /// The override node takes priority when it is assigned. Otherwise the after-quest speech node
    /// is used.
    /// </summary>
    private DialogueNode IntroNodeAfterQuest
    {
        get
        {
            if (this.overrideIntroDialogeNodeAfterQuest != null)
            {
                return this.overrideIntroDialogeNodeAfterQuest;
            }
            return this.introDialogueAfterQuest;
        }
    }

    /// <summary>
    /// The trigger's object is deactivated before speaking, so further entries into its area do not
    /// call this again while it stays inactive.
    /// </summary>
    public void TriggerActionEnteredRoom()
    {
        this.roomEntryShoutTiggerAction.gameObject.SetActive (false);

        // After the building is unlocked, the after-quest shout plays. Before that, the
        // before-quest shout plays. A null node in either case means nothing is said.
        if (this.IsNPCTownUpgradeUnlocked)
        {
            SpeechDialogueNode shoutDialogue = this.shoutDialogueAfterQuest;
            if (shoutDialogue != null)
            {
                this.Talker.Speak(shoutDialogue, null, null, null, 3f);
            }
        }
        else
        {
            SpeechDialogueNode shoutDialogue = this.shoutDialogueBeforeQuest;
            if (shoutDialogue != null)
            {
                this.Talker.Speak(shoutDialogue, null, null, null, 3f);
            }
        }
    }

    /// <summary>
    /// Works the same way as the room-entry shout, but uses a single node whatever the progression
    /// is.
    /// </summary>
    public void TriggerActionEnteredKeyArea()
    {
        this.keyAreaShoutTiggerAction.gameObject.SetActive (false);

        if (this.shoutKeyAreaDialogue != null)
        {
            this.Talker.Speak(this.shoutKeyAreaDialogue, null, null, null, 3f);
        }
    }

    /// <summary>
    /// The progression is advanced and the next node is set before the base call, so the base class
    /// starts the talk with the node chosen here.
    /// </summary>
    protected override void OnEnterUseInteractable()
    {
        DialogueNode nextNode = null;

        switch (this.GetNPCProgression())
        {
            case SaveGameData.NPCProgression.UpgradeableBuildingNPC.NotTalkedTo:
                // For example, if the building was bought before the first talk, progression jumps
                // straight from NotTalkedTo to BuildingPurchased and the after-quest intro plays.
                if (this.IsNPCTownUpgradeUnlocked)
                {
                    this.SetNPCProgression(SaveGameData.NPCProgression.UpgradeableBuildingNPC.BuildingPurchased);
                    nextNode = this.IntroNodeAfterQuest;
                }
                else
                {
                    this.SetNPCProgression(SaveGameData.NPCProgression.UpgradeableBuildingNPC.TalkedToButNotPurchased);
                    nextNode = this.introDialogueBeforeQuest;
                }
                SetNextTextNode(nextNode);
                break;
            case SaveGameData.NPCProgression.UpgradeableBuildingNPC.TalkedToButNotPurchased:
                if (this.IsNPCTownUpgradeUnlocked)
                {
                    this.SetNPCProgression(SaveGameData.NPCProgression.UpgradeableBuildingNPC.BuildingPurchased);
                    nextNode = this.IntroNodeAfterQuest;
                }
                else
                {
                    // The building is still locked, so progression stays TalkedToButNotPurchased
                    // and the during-quest intro repeats on every talk.
                    nextNode = this.introDialogueDuringQuest;
                }
                SetNextTextNode(nextNode);
                break;
            // Any other progression value, such as BuildingPurchased, always gets the after-quest
            // intro and leaves the progression unchanged.
            default:
                SetNextTextNode(this.IntroNodeAfterQuest);
                break;
        }
        base.OnEnterUseInteractable();
    }

    protected override void HandleRootDialogueClosed(DialogueNode rootNode, DialogueNode lastSpokenNode)
    {
        base.HandleRootDialogueClosed(rootNode, lastSpokenNode);
    }

    /// <summary>
    /// Maps the four supported IDs to their save fields. Any other ID reaches the throw after the
    /// switch.
    /// </summary>
    private SaveGameData.NPCProgression.UpgradeableBuildingNPC GetNPCProgression()
    {
        switch (this.upgradeIDForNPC)
        {
            case TownUpgrade.ID.ItemShop:
                return ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.HawkProgression;
            case TownUpgrade.ID.InventionRoom:
                return ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.RizzleProgression;
            case TownUpgrade.ID.Saloon:
                return ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.BarkeepProgression;
            case TownUpgrade.ID.BioLab:
                return ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.BioLabProgression;
        }
        throw new System.MissingFieldException(string.Format("SaveGameData doesn't have an NPC Progression field of type [{0}]", this.upgradeIDForNPC.ToString()));
    }

    /// <summary>
    /// Must cover the same IDs as GetNPCProgression. An ID handled in only one of the two would
    /// throw halfway through a talk.
    /// </summary>
    private void SetNPCProgression(SaveGameData.NPCProgression.UpgradeableBuildingNPC progression)
    {
        switch (this.upgradeIDForNPC)
        {
            case TownUpgrade.ID.ItemShop:
                ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.HawkProgression = progression;
                break;
            case TownUpgrade.ID.InventionRoom:
                ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.RizzleProgression = progression;
                break;
            case TownUpgrade.ID.Saloon:
                ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.BarkeepProgression = progression;
                break;
            case TownUpgrade.ID.BioLab:
                ApplicationManager.Instance.CurrentSaveGameData.GenericProgression.BioLabProgression = progression;
                break;
            default:
                throw new System.MissingFieldException(string.Format("SaveGameData doesn't have an NPC Progression field of type [{0}]", this.upgradeIDForNPC.ToString()));
        }
    }

    private TownUpgrade GetTownUpgradeFromNPC()
    {
        return ((TownLevelManager)LevelManager.Instance).GetTownUpgradeByID(this.upgradeIDForNPC);
    }
}
