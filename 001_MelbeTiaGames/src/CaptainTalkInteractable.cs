using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Talk interactble for the Town sea captain NPC.
/// </summary>
public class CaptainTalkInteractable : TalkInteractable
{
    [SerializeField]
    private SpeechDialogueNode introNode;

    [SerializeField]
    private SpeechDialogueNode shipReturnNode;

    protected override bool IsRootDialogueComplete
    {
        get
        {
            return base.IsRootDialogueComplete;
        }

        set
        {
            base.IsRootDialogueComplete = value;
        }
    }

    protected override void OnEnterUseInteractable()
    {
        var saveData = Singleton<ApplicationManager>.Instance.CurrentSaveGameData;
        // Only the Introduction state gets the intro; any other state hears the ship return line.
        if (saveData.GenericProgression.CaptainProgression == SaveGameData.NPCProgression.Captain.Introduction)
        {
            this.RootDialogueNode = this.introNode;
        }
        else
        {
            this.RootDialogueNode = this.shipReturnNode;
        }

        base.OnEnterUseInteractable();
    }

    protected override void HandleRootDialogueClosed(DialogueNode rootNode, DialogueNode lastSpokenNode)
    {
        base.HandleRootDialogueClosed(rootNode, lastSpokenNode);

        // We'll consider ourselves past this interaction once we've talked with them once
        this.IsRootDialogueComplete = true;

        // Any more talking with Captain advances FSM to final state
        Singleton<ApplicationManager>.Instance.CurrentSaveGameData.GenericProgression.CaptainProgression =
           SaveGameData.NPCProgression.Captain.SecondReturn;
    }
}
