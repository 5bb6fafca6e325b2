using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decision dialogue node to check if a node has been spoken.
/// </summary>
public class SpokenNodeDecision : BoolDecisionDialogueNode
{
    [Header("Spoken Node Decision")]
    [SerializeField]
    [Tooltip("The node you want to check if it's been spoken.")]
    private DialogueNode spokenNode;

    protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
    {
        // A null list counts as spoken, so the check passes when no history is given.
        return spokenNodes == null || spokenNodes.Contains(this.spokenNode);
    }
}
