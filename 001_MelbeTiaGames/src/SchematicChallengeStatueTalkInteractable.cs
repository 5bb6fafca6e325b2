using MelbeTiaGames.Tools;
using UnityEngine;

public class SchematicChallengeStatueTalkInteractable : TalkInteractable
{
    [SerializeField]
    private SpeechDialogueNode yesNoPrompt;

    [SerializeField]
    private SpeechDialogueNode supplementNodeAfterAccept;

    [SerializeField]
    private Door doorToOpen;

    [SerializeField]
    private Door doorToClose;

    protected override void HandleNodeAdvanced(DialogueNode previousNode, DialogueNode spokenNode, DialogueNode nextNode)
    {
        base.HandleNodeAdvanced(previousNode, spokenNode, nextNode);

        // Runs on every advance but only acts when the Talker is on the yes/no prompt.
        this.BeginTrial();
    }

    private void BeginTrial()
    {
        if (this.Talker.CurrentDialogNode == this.yesNoPrompt)
        {
            if (this.doorToOpen != null)
            {
                this.doorToOpen.SendMsg(default(Door.Messages.Open));
            }

            if (this.doorToClose != null)
            {
                this.doorToClose.SendMsg(default(Door.Messages.Close));
            }

            // Later conversations start from the after-accept node, so doors are not toggled again
            // from the prompt.
            this.RootDialogueNode = this.supplementNodeAfterAccept;
        }
    }
}
