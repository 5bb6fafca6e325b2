/*
 * Debug tool that steps through dialogue nodes with the arrow keys. On each step it stops the
 * talker, has it speak the selected node, and writes the index and node name to a debug text. The
 * index is never bounded; lookup goes through GetElementAtWrappedIndex.
 */
using MelbeTiaGames.Tools;
using TMPro;
using UnityEngine;

public class LocalizedStringChecker : RBMonoBehaviour
{
    [SerializeField]
    [NotNull]
    private System.Collections.Generic.List<DialogueNode> dialogueNodes;

    [SerializeField]
    [NotNull]
    private TextMeshProUGUI debugText;

    [SerializeField]
    [NotNull]
    private Talker talker;

    private int currentNodeIndex;

    private DialogueNode currentDialogNode
    {
        get
        {
            return this.dialogueNodes.GetElementAtWrappedIndex(this.currentNodeIndex);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            this.currentNodeIndex++;
            this.SpeakCurrentDialogNode();
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            this.currentNodeIndex--;
            this.SpeakCurrentDialogNode();
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            this.PingCurrentDialogNode();
        }
    }

    private void SpeakCurrentDialogNode()
    {
        this.talker.StopSpeaking();
        this.talker.Speak(this.currentDialogNode);

        // Shows the raw counter, which can be negative or past the list's end, rather than the
        // position inside the list.
        this.debugText.text = string.Format("Current DialogNode:\n[{0}] {1}", this.currentNodeIndex, this.currentDialogNode.name);
    }

    public void PingCurrentDialogNode()
    {
    }
}
