/*
 * Starts a trial when the player answers yes to a prompt: it opens one door, closes another and
 * swaps in a follow-up root line. The check runs after every dialogue advance through the base
 * TalkInteractable hook.
 */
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

        // Runs on every advance but only acts when the yes/no prompt was answered with yes.
        this.BeginTrial(previousNode, spokenNode);
    }

    private void BeginTrial(DialogueNode answeredNode, DialogueNode spokenNode)
    {
        // A yes is detected when the node just closed is the prompt and the node now being spoken
        // is the one the prompt leads to for the Yes response.
        if (answeredNode == this.yesNoPrompt && spokenNode == this.yesNoPrompt.GetNextNodeForResponse(null, (int)SpeechDialogueNode.ResponseKey.Yes))
        {
            if (this.doorToOpen != null)
            {
                this.doorToOpen.SendMsg(default(Door.Messages.Open));
            }

            if (this.doorToClose != null)
            {
                this.doorToClose.SendMsg(default(Door.Messages.Close));
            }

            // The next time this interactable is used, it speaks the follow-up line instead of
            // asking again.
            this.RootDialogueNode = this.supplementNodeAfterAccept;
        }
    }
}
