/*
 * Dialogue node with no text of its own. When its events run, it gives the player a reward, then
 * continues to one fixed next node, or ends the dialogue when that node is unset.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A dialogue node that pauses the dialogue to give the player a reward.
/// </summary>
public class PauseForRewardDialogueNode : DialogueNode
{
    [SerializeField]
    [Tooltip("The reward to give during the pause")]
    private Reward rewardToGive;
    [SerializeField]
    [Tooltip("The next node after pausing. Null means this will end the dialogue.")]
    private DialogueNode nextNode;
    public override GameStringInfo StringToSpeak
    {
        get { return null; }
    }

    public override bool IsLeafNode
    {
        get
        {
            // Both this check and HasResponses depend only on nextNode. When it is unset this node
            // is a leaf; when it is set the node counts as having responses, even though
            // GetResponses returns none.
            return GetNextNodeForResponse(null) == null;
        }
    }

    public override bool HasResponses
    {
        get
        {
            return GetNextNodeForResponse(null) != null;
        }
    }

    public override bool IsTalkable
    {
        get { return true; }
    }

    /// <summary>
    /// Ignores both arguments, so every response leads to the same node.
    /// </summary>
    public override DialogueNode GetNextNodeForResponse(IList<DialogueNode> spokenNodes, int response = -1)
    {
        return this.nextNode;
    }

    public override Dictionary<int, Response> GetResponses()
    {
        return new Dictionary<int, Response>();
    }

    public override void ExecuteEvents()
    {
        base.ExecuteEvents();

        // Give the player the reward
        Player player = Player.FromIndex(0);

        if (player != null)
        {
            if(rewardToGive != null)
            {
                Inventory inventory = player.PlayerObject.GetComponent<InventoryUser>().Inventory;
                // The reward's seen flag is cleared before the reward is added to player 0's
                // inventory. Without a player or a reward, only the base events run.
                ApplicationManager.Instance.CurrentSaveGameData.SetRewardSeen(rewardToGive, false);
                inventory.AddReward(rewardToGive);
            }
        }
    }   
}
