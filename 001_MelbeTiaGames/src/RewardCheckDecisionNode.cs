using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decision dialogue node to check if the player has the inventory
/// reward specified.
/// </summary>
public class RewardCheckDecisionNode : BoolDecisionDialogueNode
{
    [Header("Reward Check Decision")]
    [SerializeField]
    private Reward rewardToCheckFor;

    /// <summary>
    /// With no player 0 the answer is false, not an error.
    /// </summary>
    protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
    {
        Player player = Player.FromIndex(0);

        bool decision = false;
        if (player != null)
        {
            decision = player.PlayerObject.GetComponent<InventoryUser>().Inventory.HasReward(rewardToCheckFor);
        }

        return decision;
    }
}
