/*
 * Runs a dialogue tree in a dialog view. ShowDialogueNode resets the spoken-node history, shows
 * the dialog and speaks the first node. Each confirmation from the view picks the next node from
 * the response and the history, skipping nodes that are not talkable. When no next node remains,
 * the node view is hidden and DialogFinished is raised.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MelbeTiaGames.Sparklite.UI
{
#pragma warning disable SA1649 // File name must match first type name

    /// <summary>
    /// A dialog view.
    /// </summary>
    public class ArchitectsDialog : UIDialog
    {
        [SerializeField]
        private DialogueNodeViewBase dialogueView;

        private DialogueNode currentNode;
        private List<DialogueNode> previouslySpokenNodes;

        public event System.Action DialogFinished;

        public void ShowDialogueNode(DialogueNode node)
        {
            // Uses a fresh history for each call, so nodes spoken in an earlier run do not affect
            // branching.
            this.previouslySpokenNodes = new List<DialogueNode>();

            this.Show();

            this.currentNode = this.SpeakNode(node);
        }

        private DialogueNode SpeakNode(DialogueNode node)
        {
            this.previouslySpokenNodes.Add(node);
            // Registers HandleNodeConfirmed as the view's callback, which drives the rest of the
            // tree.
            this.dialogueView.ShowDialogueNode(node, 0.05f, 0.0f, this.HandleNodeConfirmed, null);

            return node;
        }

        private void HandleNodeConfirmed(int response)
        {
            DialogueNode nextNode = GetNextNodeToExecute(this.previouslySpokenNodes, this.currentNode, response);
            if (nextNode != null)
            {
                this.currentNode = this.SpeakNode(nextNode);
            }
            else
            {
                this.HandleDialogTreeComplete();
            }
        }

        private void HandleDialogTreeComplete()
        {
            this.dialogueView.Hide();
            if (this.DialogFinished != null)
            {
                this.DialogFinished();
            }
        }

        /// <summary>
        /// Follows the same response index through untalkable nodes until it reaches a talkable
        /// node or null.
        /// </summary>
        private static DialogueNode GetNextNodeToExecute(IList<DialogueNode> previouslySpokenNodes, DialogueNode currentNode, int response)
        {
            DialogueNode nextNode = currentNode.GetNextNodeForResponse(previouslySpokenNodes, response);
            while (nextNode != null && !nextNode.IsTalkable)
            {
                nextNode = nextNode.GetNextNodeForResponse(previouslySpokenNodes, response);
            }

            return nextNode;
        }
    }

    #pragma warning restore SA1649 // File name must match first type name
}
