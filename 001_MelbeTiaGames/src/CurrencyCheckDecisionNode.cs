using MelbeTiaGames.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Checks the inventory's currency amount to a particular value and branches to either a true node or
/// false node
/// </summary>
public class CurrencyCheckDecisionNode : BoolDecisionDialogueNode
{
	#region Inspector
	[Header("Currency Check Decision")]
	[SerializeField]
	private CurrencyAmount currencyAmountToCheck;
	#endregion

	protected override bool ExecuteDecision(IList<DialogueNode> spokenNodes)
	{
		Player player = Player.FromIndex(0);
		// Without player 0 the check fails, sending the dialogue down the false branch.
		if(player == null)
		{
			return false;
		}

		// Equal to the amount counts as enough; assumes the player object has an InventoryUser.
		return player.PlayerObject.GetComponent<InventoryUser>().Inventory.GetAmountOfCurrency(currencyAmountToCheck.Currency) >= currencyAmountToCheck.Amount;
	}
}
