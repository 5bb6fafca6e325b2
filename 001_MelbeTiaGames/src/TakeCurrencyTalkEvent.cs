/*
 * Dialogue event asset that removes a configured currency amount from the first player's
 * inventory, warning first if they hold less.
 */
using UnityEngine;

[CreateAssetMenu(menuName = ("Talker/TalkEvents/TakeCurrency TalkEvent"))]
public class TakeCurrencyTalkEvent : TalkEvent
{
	[SerializeField]
	private CurrencyAmount amountToTake;

	public override void Execute()
	{
		var player = Player.FromIndex(0);
		if (player == null)
		{
			// With no player at index 0 there is no inventory to take from.
			return;
		}

		var inventory = player.PlayerObject.GetComponent<InventoryUser>().Inventory;
		if (inventory.GetAmountOfCurrency(this.amountToTake.Currency) < this.amountToTake.Amount)
		{
			Debug.LogWarning(string.Format("TalkEvent is trying to take a currency [{0}] from the player that they do not have. Did you mean to check for the amount but forget? For now, we will just take what we can.", this.amountToTake));
		}

		// Still runs after the warning, so a shortfall is left to RemoveCurrencyAmount.
		inventory.RemoveCurrencyAmount(this.amountToTake);
	}
}
